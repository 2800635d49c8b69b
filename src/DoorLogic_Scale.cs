/*
 * Opens doors by scaling each holder to its own scaleVec and closes them by scaling back to one,
 * over 0.3 s with LeanTween, with an optional sound. A request for the current state is ignored,
 * and each holder's running tween is cancelled before the new one starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoorLogic_Scale : MonoBehaviour
{

    [Header("Sounds")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip soundOpen;
    [SerializeField] private AudioClip soundClose;

    [SerializeField] private List<DoorScale> listOfDoors = new List<DoorScale>();

    /// <summary>
    /// Starts at the enum's zero value; a first request for that state does nothing.
    /// </summary>
    private DoorState currentDoorState = default;

    public void OnSetDoorState(DoorState targetState)
    {
        if (currentDoorState == targetState)
            return;

        currentDoorState = targetState;

        foreach (DoorScale item in listOfDoors)
        {
            // Cancelling first lets a reversed request start from the current scale.
            LeanTween.cancel(item.holder);

            if (targetState == DoorState.OPEN)
            {
                LeanTween.scale(item.holder, item.scaleVec, 0.3f).setEase(LeanTweenType.easeOutSine);
                if (audioSource)
                {
                    if (soundOpen)
                        audioSource.clip = soundOpen;

                    audioSource.Play();
                }
            }
            else if (targetState == DoorState.CLOSED)
            {
                // Closing always returns to unit scale, whatever the holder's scale was before
                // opening.
                LeanTween.scale(item.holder, Vector3.one, 0.3f).setEase(LeanTweenType.easeInSine);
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
    public class DoorScale
    {
        public GameObject holder;
        public Vector3 scaleVec;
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
