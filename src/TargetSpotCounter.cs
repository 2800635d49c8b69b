/*
 * Shows a target zone's remaining count as a number. A spinning wait sprite replaces it while a
 * check runs, and a completed sprite replaces it at zero, each change a 0.25 s LeanTween scale. It
 * starts in the waiting state, so the first OnUpdateAmount hides the spinner and shows the number.
 * A collision with anything outside its own parent makes its Rigidbody non-kinematic.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TargetSpotCounter : MonoBehaviour
{
    [SerializeField] TextMeshPro numberCounter;

    [SerializeField] SpriteRenderer waitSprite;
    [SerializeField] SpriteRenderer completedSprite;

    bool waitingForInfo = true;

    // Update is called once per frame
    void Update()
    {
        if(waitingForInfo)
        {
            // The spinner turns at 200 degrees per second, but only while waiting.
            waitSprite.transform.Rotate(Vector3.back * Time.deltaTime * 200f);
        }
    }


    private void OnCollisionEnter(Collision collision)
    {
        if(collision.transform.parent == transform.parent)
        {
            return;
        }

        GetComponent<Rigidbody>().isKinematic = false;
    }


    public void OnUpdateAmount(int value)
    {
        numberCounter.SetText(value.ToString());
        OnSetLoadingState(false);

        // Zero or below means nothing is missing: the spinner and number shrink away, and the
        // completed sprite grows from zero to 0.35.
        if(value <= 0)
        {
            // Tweens are cancelled first, so the grow just started by OnSetLoadingState(false)
            // does not fight this shrink.
            LeanTween.cancel(waitSprite.gameObject);
            LeanTween.cancel(numberCounter.gameObject);

            LeanTween.scale(waitSprite.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
            LeanTween.scale(numberCounter.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);

            completedSprite.transform.localScale = Vector3.zero;
            completedSprite.gameObject.SetActive(true);
            LeanTween.scale(completedSprite.gameObject, new Vector3(0.35f, 0.35f, 1), 0.25f).setEase(LeanTweenType.easeOutBack);
        }
        else if (completedSprite.gameObject.activeSelf)
        {
            // Short again after completion, e.g. a box taken out: the tick goes and the number
            // grows back, which OnSetLoadingState skips when no check was running.
            completedSprite.gameObject.SetActive(false);
            LeanTween.cancel(numberCounter.gameObject);
            LeanTween.scale(numberCounter.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);
        }
    }

    public void OnSetLoadingState(bool active)
    {
        // A call with the current state does nothing, so tweens restart only on a real change.
        if (waitingForInfo == active)
        {
            return;
        }

        waitingForInfo = active;

        LeanTween.cancel(waitSprite.gameObject);
        LeanTween.cancel(numberCounter.gameObject);

        if (active)
        {
            LeanTween.scale(waitSprite.gameObject, new Vector3(0.6f, 0.6f, 1), 0.25f).setEase(LeanTweenType.easeOutBack);
            LeanTween.scale(numberCounter.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
        }
        else
        {
            LeanTween.scale(waitSprite.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
            LeanTween.scale(numberCounter.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack);
        }
    }

}
