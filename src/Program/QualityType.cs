/// <summary>
/// Distinguishes two quality levels, HD and SD, with implicit values 0 and 1.
/// </summary>
public enum QualityType {
	HD,
	SD
}
