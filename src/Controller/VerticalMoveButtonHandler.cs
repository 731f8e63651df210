/// <summary>
/// Declares a callback signature passing one float value for vertical movement input.
/// </summary>
public delegate void VerticalMoveButtonHandler (float value);
