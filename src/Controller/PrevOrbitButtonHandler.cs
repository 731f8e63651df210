/// <summary>
/// Declares a parameterless callback signature for stepping to the previous orbit.
/// </summary>
public delegate void PrevOrbitButtonHandler ();
