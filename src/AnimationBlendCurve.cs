/// <summary>
/// Shape of a cross-fade between two animations (see AnimationBlender).
/// </summary>
public enum AnimationBlendCurve
{
	Linear = 0,
	EaseIn,
	EaseOut,
	SCurve,
}
