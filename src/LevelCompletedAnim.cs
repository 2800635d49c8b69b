using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The percent meter of the level-completed panel: counts the fill and the text up from 0 to
/// currentProgress.
/// </summary>
public class LevelCompletedAnim : MonoBehaviour
{
    [HideInInspector]
    public int currentProgress;

    [SerializeField] private Image progressFill;
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private float animTime = 1f;

    public void OnStartAnim()
    {
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, OnSetProgress, 0f, currentProgress, animTime).setEase(LeanTweenType.easeOutSine);
    }

    public void OnReset()
    {
        LeanTween.cancel(gameObject);
        OnSetProgress(0f);
    }

    private void OnSetProgress(float value)
    {
        progressFill.fillAmount = value / 100f;
        progressText.text = Mathf.RoundToInt(value) + "%";
    }
}
