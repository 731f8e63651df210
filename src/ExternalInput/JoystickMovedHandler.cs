/*
 * Declares a callback signature passing a relative Vector3 when the joystick moves.
 */
using UnityEngine;

public delegate void JoystickMovedHandler (Vector3 relativeVector);
