using UnityEngine;

// Marks a human prefab's static form: DynamicHumanSpawnPointBehaviour removes it from the people it spawns.
public class StaticHumanBehaviour : MonoBehaviour
{
}
