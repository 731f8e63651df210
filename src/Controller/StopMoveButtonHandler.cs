/// <summary>
/// Declares a parameterless callback signature for the stop move button.
/// </summary>
public delegate void StopMoveButtonHandler ();
