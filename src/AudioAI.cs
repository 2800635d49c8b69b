/*
 * Drives a three-part movement sound from input passed in on each call. The first moving call
 * plays the start clip, and the looping idle clip begins only after the start clip has finished;
 * its pitch then follows speed. When input returns to zero, the stop clip plays only if the idle
 * clip was running. A separate source plays one-shot clips.
 */
using UnityEngine;

public class AudioAI : MonoBehaviour
{
    [Space(5)]
    [SerializeField] float      movePitchStart = 1f;
    [SerializeField] float      movePitch = 0.07f;
    [SerializeField] float      moveMaxPitch = 1.5f;

    [SerializeField]
    private AudioSource      AudioMoveStart;
    [SerializeField]
    private AudioSource      AudioMoveIdle;
    [SerializeField]
    private AudioSource      AudioMoveStop;

    [SerializeField]
    private AudioSource      AudioRandom;

    bool                didPlayStartSound;
    public void OnMoveChar(Vector3 directInput, float rbVelocity = 1f)
    {
        // Only x and z count as movement; y is ignored.
        if(!Mathf.Approximately(directInput.x, 0) || !Mathf.Approximately(directInput.z, 0))
        {
            if(didPlayStartSound)
            {
                if(!AudioMoveStart.isPlaying && !AudioMoveIdle.isPlaying)
                {
                    AudioMoveIdle.Play();
                }
                else if(AudioMoveIdle.isPlaying)
                {
                    // Pitch grows with speed: velocity 5 gives 1 + 5 × 0.07 = 1.35, while velocity
                    // 10 gives 1.7 and is clamped to 1.5.
                    AudioMoveIdle.pitch = Mathf.Clamp(movePitchStart + (rbVelocity * movePitch), 0, moveMaxPitch);
                }
            }
            else
            {
                didPlayStartSound = true;
                AudioMoveStart.Play();
            }
        }
        else if(didPlayStartSound){
            if(AudioMoveIdle.isPlaying)
            {
                AudioMoveIdle.Stop();
                AudioMoveStop.Play();
            }
            didPlayStartSound = false;
        }
    }

    public void OnPlayClip(AudioClip clip)
    {
        AudioRandom.PlayOneShot(clip);
    }
}
