/*
 * Declares a callback signature that receives the new light direction vector when daytime changes.
 */
using UnityEngine;

public delegate void DaytimeChangedHandler (Vector3 newLightDirection);
