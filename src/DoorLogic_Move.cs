/*
 * Slides a set of doors between their scene positions and target spots with LeanTween and plays an
 * open or close sound. Awake records each door's world start position and its target spot's
 * position. OnSetDoorState tweens every door toward one of them, and the two parameterless
 * wrappers pick the state.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoorLogic_Move : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float openSpeed = 0.3f;
    [SerializeField] private float closeSpeed = 0.3f;


    [Header("Sounds")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip soundOpen;
    [SerializeField] private AudioClip soundClose;

    [Header("Doors")]
    [SerializeField] private List<DoorInfo> listOfDoors = new List<DoorInfo>();

    /// <summary>
    /// Starts at the enum's zero value, so a first request for that state is ignored.
    /// </summary>
    private DoorState currentDoorState = default;


    private void Awake()
    {
        foreach (DoorInfo item in listOfDoors)
        {
            // Positions are captured once, so moving a target spot later has no effect.
            item.startPosition = item.doorObject.transform.position;
            item.finishPosition = item.targetSpot.position;
        }
    }

    public void OnSetDoorState(DoorState targetState)
    {
        if (currentDoorState == targetState)
            return;

        currentDoorState = targetState;

        foreach (DoorInfo item in listOfDoors)
        {
            // Cancels any running tween on the door, so reversing mid-move starts from where the
            // door is now.
            LeanTween.cancel(item.doorObject);

            if (targetState == DoorState.OPEN)
            {
                // openSpeed and closeSpeed are durations in seconds, not speeds.
                LeanTween.move(item.doorObject, item.finishPosition, openSpeed).setEase(LeanTweenType.easeOutSine);

                if (audioSource)
                {
                    if (soundOpen)
                        audioSource.clip = soundOpen;

                    // Called once per door on the same source, so each call restarts the clip.
                    audioSource.Play();
                }


            }
            else if (targetState == DoorState.CLOSED)
            {
                LeanTween.move(item.doorObject, item.startPosition, closeSpeed).setEase(LeanTweenType.easeInSine);

                if (audioSource)
                {
                    if (soundClose)
                        audioSource.clip = soundClose;

                    audioSource.Play();
                }
            }
        }
    }

    [System.Serializable]
    public class DoorInfo
    {
        public GameObject doorObject;
        public Transform targetSpot;

        [HideInInspector]
        public Vector3 startPosition = Vector3.zero;
        [HideInInspector]
        public Vector3 finishPosition = Vector3.zero;
    }

    public void OnSetDoorState_Close()
    {
        OnSetDoorState(DoorState.CLOSED);
    }

    public void OnSetDoorState_Open()
    {
        OnSetDoorState(DoorState.OPEN);
    }
}
