using UnityEngine;

// Marks a car prefab's static form: DynamicCarSpawnPointBehaviour removes it from the cars it spawns.
public class StaticCarBehaviour : MonoBehaviour
{
}
