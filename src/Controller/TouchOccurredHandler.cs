/// <summary>
/// Declares a parameterless callback signature raised when a touch occurs.
/// </summary>
public delegate void TouchOccuredEventHandler();
