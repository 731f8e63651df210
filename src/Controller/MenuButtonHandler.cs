/// <summary>
/// Declares a parameterless callback signature for presses of the menu button.
/// </summary>
public delegate void MenuButtonHandler ();
