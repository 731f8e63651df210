/// <summary>
/// Numbers the four screen corners explicitly, from LeftTop at 0 to RightBottom at 3.
/// </summary>
public enum Placement
{
	LeftTop = 0,
	LeftBottom = 1,
	RightTop = 2,
	RightBottom = 3,
}
