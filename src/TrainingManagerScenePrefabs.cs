/*
 * Holds the spawn-point and trigger prefab references set in the inspector.
 */
using UnityEngine;

public class TrainingManagerScenePrefabs : MonoBehaviour
{
    public GameObject SpawnPointPrefab;
    public GameObject TriggerPrefab;
}
