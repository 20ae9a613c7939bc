/// <summary>
/// The traced symbols. The value is the gesture id in the gesture library ("Gestures/gestures"):
/// ids 0 to 31 are the stored shapes (32 to 63 are their reversed copies, built at start).
/// The QTE symbols come first, in the order of the QTE HUD's Symbols array; the eight demon
/// barrier glyphs close the range (barrier variant n is DemonBarrier1 + n - 1).
/// RandomShape asks the QTE HUD to pick one of its symbols at random.
/// </summary>
public enum GestureShape
{
	RandomShape = -1,

	Symbol1 = 0,
	Symbol2,
	Symbol3,
	Symbol4,
	Symbol5,
	Symbol6,
	Symbol7,
	Symbol8,
	Symbol9,
	Symbol10,
	Symbol11,
	Symbol12,
	Symbol13,
	Symbol14,
	Symbol15,
	Symbol16,
	Symbol17,
	Symbol18,
	Symbol19,
	Symbol20,
	Symbol21,
	Symbol22,
	Symbol23,
	Symbol24,

	DemonBarrier1 = 24,
	DemonBarrier2,
	DemonBarrier3,
	DemonBarrier4,
	DemonBarrier5,
	DemonBarrier6,
	DemonBarrier7,
	DemonBarrier8,
}

/// <summary>
/// How a traced gesture ended.
/// </summary>
public enum GestureSuccessType
{
	Success = 0,
	Fail,
	TimeOut,
}
