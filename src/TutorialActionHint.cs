/*
 * Shows a localized tutorial hint as two TextMeshPro layers with different font styles and removes
 * it with a shrinking tween and a particle burst. OnSetHint cancels any running pop and resets the
 * scale to one, so the same hint can be shown again after OnPop.
 */
using UnityEngine;
using TMPro;

public class TutorialActionHint:MonoBehaviour
{
    [SerializeField] private TextMeshPro textNoShadow = null;
    [SerializeField] private TextMeshPro textShadow = null;

    [Space(4)]
    public ParticleSystem completeParticle;
    
    public void OnSetHint(string text)
    {
        LocalizationManager.OnSetStringTranslated(textNoShadow, text, LanguageFontStyle.outline);
        LocalizationManager.OnSetStringTranslated(textShadow, text, LanguageFontStyle.game);
        LeanTween.cancel(gameObject);
        transform.localScale = Vector3.one;
    }

    public void OnPop()
    {
        LeanTween.scale(gameObject, Vector3.zero, 0.3f).setEase(LeanTweenType.easeInBack);
        // The particle starts at 0.25 seconds, shortly before the 0.3 second shrink ends.
        LeanTween.delayedCall(0.25f, () =>
        {
            if (completeParticle != null)
            {
                completeParticle.Play();
            }
        });
    }
}
