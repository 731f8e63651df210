/// <summary>
/// Declares a parameterless callback signature for presses of the flat exit button.
/// </summary>
public delegate void FlatExitButtonHandler ();
