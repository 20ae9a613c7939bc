/// <summary>
/// Named slots of SyberioGame.PerfCounter (slot n averages over n seconds; slot 0 is unused).
/// Fencing is the one-second counter the blade trails read to pick their subdivisions.
/// </summary>
public enum PerfCounters
{
	Fencing = 1,
}
