/*
 * Plays a collision sound chosen by impact strength. Each AudiData entry has a minimum impact,
 * clips, a pitch range and tags to ignore. A hit picks the entry with the highest threshold the
 * impact reaches, plays a random clip from it, and needs SoundController's approval.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollisionSound : MonoBehaviour
{
    [Serializable]
    public class AudiData
    {
        public List<AudioClip> audioClips = new List<AudioClip>();
        public float forceImpact = 2.0f;
        public Vector2 pitchRange = Vector2.one;
        [Space(5f)]
        public List<string> ignoreTags = new List<string>();
    }

    /// <summary>
    /// Index of the chosen entry, or -1 when none fits.
    /// </summary>
    private int indexOfData = -1;
    public List<AudiData> audiDataList = new List<AudiData>();

    float forceOfImpact;
    float bigestImpactValue;
    int randomID;
    public AudioSource forcedAudioSource;

    [Header("Extra Checks")]
    public bool EnableMeshCheck = false;
    private MeshRenderer meshToCheck = null;

    void Awake()
    {
        if (EnableMeshCheck)
        {
            meshToCheck = GetComponent<MeshRenderer>();
        }

        // Without an assigned source, one on this object is used.
        if(forcedAudioSource == null)
        {
            forcedAudioSource = GetComponent<AudioSource>();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (EnableMeshCheck && meshToCheck != null)
        {
            // With the check on, hits while the mesh is hidden are silent.
            if (meshToCheck.enabled == false) return;
        }

        forceOfImpact = collision.relativeVelocity.magnitude;
        // Relative speeds of 1 or less never make sound.
        if (forceOfImpact <= 1f) { return; }

        bigestImpactValue = 0;
        indexOfData = -1;

        for (int i = 0; i < audiDataList.Count; i++)
        {
            if (audiDataList[i].ignoreTags.Contains(collision.collider.tag)) continue;
            // Example: thresholds 2, 5 and 8 with impact 6 pick 5. Because of <=, the later entry
            // wins when thresholds are equal.
            if (forceOfImpact >= audiDataList[i].forceImpact && bigestImpactValue <= audiDataList[i].forceImpact)
            {
                bigestImpactValue = audiDataList[i].forceImpact;
                indexOfData = i;
            }
        }

        if (indexOfData != -1)
        {
            randomID = UnityEngine.Random.Range(0, audiDataList[indexOfData].audioClips.Count);
            // A clip already playing is never interrupted; the new hit is dropped.
            if (forcedAudioSource != null && !forcedAudioSource.isPlaying)
            {
                forcedAudioSource.pitch = UnityEngine.Random.Range(audiDataList[indexOfData].pitchRange.x, audiDataList[indexOfData].pitchRange.y);
                forcedAudioSource.clip = audiDataList[indexOfData].audioClips[randomID];
                // With no SoundController instance, nothing plays.
                if(SoundController.Instance != null && SoundController.Instance.CanPlaySound(forcedAudioSource.clip.name, forcedAudioSource.clip.length))
                {
                    forcedAudioSource.Play();
                }
                
            }
        }
    }
}
