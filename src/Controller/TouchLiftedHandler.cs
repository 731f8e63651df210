/// <summary>
/// Declares a parameterless callback signature raised when a touch is lifted.
/// </summary>
public delegate void TouchLiftedHandler();
