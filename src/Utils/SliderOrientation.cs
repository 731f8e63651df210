/// <summary>
/// Numbers slider directions explicitly: Horizontal 0, Vertical 1, and Both 2.
/// </summary>
public enum SliderOrientation
{
	Horizontal = 0,
	Vertical = 1,
	Both = 2
}
