/// <summary>
/// Declares a parameterless callback signature for events raised when a touch lifts.
/// </summary>
public delegate void TouchLiftedEventHandler();
