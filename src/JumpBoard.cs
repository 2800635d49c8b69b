/*
 * Plays one random clip each time a hinged board swings past -8 degrees, checking the hinge angle
 * on every physics step.
 */
using System.Collections.Generic;
using UnityEngine;

public class JumpBoard : MonoBehaviour
{
    [SerializeField]
    private HingeJoint boardJoint = null;
    [SerializeField]
    private AudioSource audioSource = null;

    [Space(5)]
    [SerializeField]
    private List<AudioClip> listOfClips = new List<AudioClip>();

    private bool canPlaySound = true;

    void FixedUpdate()
    {
        if (boardJoint == null)
        {
            return;
        }

        if (boardJoint.angle < -8)
        {
            if (canPlaySound &&
                !audioSource.isPlaying)
            {
                canPlaySound = false;
                audioSource.clip = listOfClips[Random.Range(0, listOfClips.Count)];
                audioSource.Play();
            }
        }
        else
        {
            // Re-arms the sound only once the angle returns to -8 or above, so each dip plays one
            // clip.
            canPlaySound = true;
        }
    }
}
