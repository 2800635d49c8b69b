/*
 * Plays a teleport burst. Every outline sprite and the base light snap to their start color and
 * tween to their end color over 0.64 s. The particles restart from the beginning, and the sound
 * plays if one is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeleportExplode : MonoBehaviour
{
    [SerializeField] List<SpriteRenderer> listOutlineFade = new List<SpriteRenderer>();

    [SerializeField] Color colStartOutline = Color.white;
    [SerializeField] Color colEndOutline = Color.white;
    [SerializeField] Color colStartBase = Color.white;
    [SerializeField] Color colEndBase = Color.white;

    [SerializeField] SpriteRenderer baseLight;

    [SerializeField] ParticleSystem explodeParticles;

    [SerializeField] AudioSource AudioSource;

    public void OnBlowTeleport()
    {
        foreach (var outline in listOutlineFade)
        {
            outline.color = colStartOutline;
            // Cancelling first means a repeated burst replaces a color tween that is still running
            // instead of overlapping it.
            LeanTween.cancel(outline.gameObject);
            LeanTween.color(outline.gameObject, colEndOutline, 0.4f + 0.24f);
        }

        baseLight.color = colStartBase;
        LeanTween.cancel(baseLight.gameObject);
        LeanTween.color(baseLight.gameObject, colEndBase, 0.4f + 0.24f);

        explodeParticles.Stop();
        explodeParticles.Play();

        if(AudioSource != null)
        {
            AudioSource.Play();
        }
    }
}
