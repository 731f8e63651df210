/*
 * Declares a callback signature passing a relative Vector3 for joystick movement events.
 */
using UnityEngine;

public delegate void JoystickMovedEventHandler (Vector3 relativeVector);
