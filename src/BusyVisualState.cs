/// <summary>
/// Five visual states valued 0 to 4, with Idle first as the default.
/// </summary>
public enum BusyVisualState
{
	Idle,
	Pressed,
	Busy,
	Slow,
	LongWait
}
