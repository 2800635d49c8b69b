/*
 * Swaps a UI icon with a wipe: the new sprite sits in a rect whose width tweens open, then it
 * becomes the active icon and the rect collapses again. OnSetStartIcon must run first, since it
 * records the rect size whose height the tween keeps.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayTeleport : MonoBehaviour
{
    [Header("Parametrs")]
    [SerializeField] private float changeSpeed = 1.0f;
    [SerializeField] private float finishY = 0;

    [Header("References")]
    [SerializeField] private RectTransform RectChange;
    [SerializeField] private Image IconChange;
    [SerializeField] private Image IconActive;

    private Vector2 rectSizeVec = Vector2.zero;
    private bool changeInProgress = false;

    public bool canChangeIcon { get { return !changeInProgress; } }

    public void OnSetStartIcon(Sprite icon)
    {
        IconActive.sprite = icon;
        rectSizeVec = RectChange.sizeDelta;
    }

    public void OnChangeIcon(Sprite icon)
    {
        // Requests made during a change are dropped; canChangeIcon reports when a new one will be
        // accepted.
        if (changeInProgress)
            return;

        changeInProgress = true;
        IconChange.sprite = icon;

        // Tweens the width from 0 to finishY over changeSpeed seconds, keeping the recorded
        // height.
        LeanTween.value(RectChange.gameObject, (value) =>
        {
            rectSizeVec.x = value;
            RectChange.sizeDelta = rectSizeVec;
        },
        0, finishY, changeSpeed).setEase(LeanTweenType.easeInOutQuad).setOnComplete(OnCompletedChange);

    }

    private void OnCompletedChange()
    {
        IconActive.sprite = IconChange.sprite;

        rectSizeVec.x = 0.0f;
        RectChange.sizeDelta = rectSizeVec;

        changeInProgress = false;
    }
}
