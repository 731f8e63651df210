/// <summary>
/// Enumerates eight on-screen controls: vertical movement, menu, orbit stepping, orbit zooming and
/// flat exit.
/// </summary>
public enum ControllerType {
	UpButton,
	DownButton,
	MenuButton,
	NextOrbitButton,
	PrevOrbitButton,
	ZoomInOrbitButton,
	ZoomOutOrbitButton,
	FlatExitButton
}
