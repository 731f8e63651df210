/// <summary>
/// Declares a callback signature passing one float value for orbit zoom input.
/// </summary>
public delegate void ZoomOrbitButtonHandler (float value);
