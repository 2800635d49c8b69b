/*
 * Shows a zone's state. Each known state plays its particle effect, fades the outline sprites to
 * its color, sets the line animator's speed and tweens the base to a scale derived from size. Any
 * other state plays no particles and shrinks the base to zero. OnSetZoneSize sets the scale at
 * once without tweening.
 */
using System.Collections.Generic;
using UnityEngine;




public class TrustZone : MonoBehaviour
{
    [Header("Particles")]
    [SerializeField] ParticleSystem ParticleWelcome;
    [SerializeField] ParticleSystem ParticleLeave;
    [SerializeField] ParticleSystem ParticleProcess;

    [Header("Colors")]
    [SerializeField] Color ColorZoneWelcome = Color.white;
    [SerializeField] Color ColorZoneLeave = Color.white;
    [SerializeField] Color ColorZoneProcess = Color.white;
    [SerializeField] List<SpriteRenderer> linesToColor = new List<SpriteRenderer>();

    [Header("References")]
    [SerializeField] GameObject ZoneBase ;

    [Header("Friend Lines")]
    [SerializeField] Animator animLines ;


    public void OnSetZoneState(ZoneType zoneType, float size = 2)
    {
        Color targetColor = Color.white;
        float fadeTime = 0;

        OnStopParticles();

        if (zoneType == ZoneType.Leave)
        {
            fadeTime = 0.2f;
            ParticleLeave.Play();
            targetColor = ColorZoneLeave;
            animLines.SetFloat("speed", 1f);

        }
        else if (zoneType == ZoneType.Process)
        {
            fadeTime = 0.3f;
            ParticleProcess.Play();
            targetColor = ColorZoneProcess;
            animLines.SetFloat("speed", 0.5f);
        }
        else if (zoneType == ZoneType.Welcome)
        {
            fadeTime = 0.1f;
            ParticleWelcome.Play();
            targetColor = ColorZoneWelcome;
            animLines.SetFloat("speed", -0.5f);
        }
        else
        {
            fadeTime = 0.1f;
            size = 0;
            animLines.SetFloat("speed", 0f);
        }

        foreach (SpriteRenderer line in linesToColor)
        {
            // Cancelling first keeps an earlier fade from overwriting this one, and each fade
            // starts from the line's current color.
            LeanTween.cancel(line.gameObject);
            Color startColor = line.color;
            LeanTween.value(line.gameObject, (Color valueColor) => {
                line.color = valueColor;
            }, startColor, targetColor, fadeTime);
        }

        LeanTween.cancel(ZoneBase.gameObject);
        // Scale is size divided by 2.5 on x and y, so the default size 2 gives 0.8, reached over a
        // quarter second.
        LeanTween.scale(ZoneBase.gameObject, new Vector3(size / 2.5f, size / 2.5f, 1), 0.25f).setEase(LeanTweenType.easeInOutQuad);
    }


    private void OnStopParticles()
    {
        ParticleWelcome.Stop();
        ParticleLeave.Stop();
        ParticleProcess.Stop();
    }

    public void OnSetZoneSize(float size)
    {
        // Cancels any running scale tween so that it cannot override the value set here.
        LeanTween.cancel(ZoneBase.gameObject);
        ZoneBase.transform.localScale = new Vector3(size / 2.5f, size / 2.5f, 1);
    }

}
