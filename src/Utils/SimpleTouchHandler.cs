/*
 * Declares a callback signature passing the touch position as a Vector2.
 */
using UnityEngine;

public delegate void SimpleTouchHandler (Vector2 position);
