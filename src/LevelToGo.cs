/*
 * Serializable data holders edited in the Inspector: one pairs a door object with start and target
 * vectors; the other holds a scripted walk's delays, target transforms and event callbacks.
 */
using UnityEngine;

[System.Serializable]
public class DoorData
{
    public GameObject door;
    public Vector3 targetVec = Vector3.zero;
    public Vector3 startVec = Vector3.zero;
}

// ==========

[System.Serializable]
public class CinemaWalkSpot
{
    [Header("Data")]
    public float cooldownBeforeStartCall = 0f;
    public float cooldownBeforeWalkStart = 1f;
    public float cooldownBeforeEndCall = 1f;

    [Space(5)]
    public Transform walkTarget;
    public Transform walkTargetLookAt;

    [Header("Callbacks")]
    public UnityEngine.Events.UnityEvent walkStartCallback;
    public UnityEngine.Events.UnityEvent walkTargetCallback;
}
