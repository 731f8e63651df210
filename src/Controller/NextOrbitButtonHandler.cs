/// <summary>
/// Declares a parameterless callback signature for stepping to the next orbit.
/// </summary>
public delegate void NextOrbitButtonHandler ();
