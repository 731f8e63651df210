/// <summary>
/// Lists camera view modes, with ORBITAL fixed at 0, so FLAT_TOP implicitly becomes 6.
/// </summary>
public enum ViewMode
{
	ORBITAL = 0,
	FREE,
	FPS,
	PATH,
	CUBEMAP,
	FLAT_FPS,
	FLAT_TOP
}
