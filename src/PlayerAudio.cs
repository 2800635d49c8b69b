using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A robot's sounds: one-shot clips by type, and the movement loop of a start clip, an idle loop
/// and a stop clip.
/// </summary>
public class PlayerAudio : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private AudioSource audioMoveStart;
    [SerializeField] private AudioSource audioMoveIdle;
    [SerializeField] private AudioSource audioMoveStop;

    [Header("Robot Sounds")]
    [SerializeField] private AudioSource audioRandom;
    [SerializeField] private List<RobotSounds> robotSounds = new List<RobotSounds>();

    private List<AudioClip> possibleAudios = new List<AudioClip>();
    private bool didPlayStartSound;

    /// <summary>
    /// Plays a random clip of the type; a type with no clip plays nothing.
    /// </summary>
    public void OnPlayRobotSound(RobotAudioType type)
    {
        possibleAudios.Clear();

        foreach (RobotSounds robotSound in robotSounds)
        {
            if (robotSound.type == type)
            {
                possibleAudios.Add(robotSound.sound);
            }
        }

        if (possibleAudios.Count != 0)
        {
            audioRandom.PlayOneShot(possibleAudios[Random.Range(0, possibleAudios.Count)]);
        }
    }

    /// <summary>
    /// Called every frame with the move direction. The first non-zero direction plays the start
    /// clip, the idle loop follows it with its pitch rising by speed (10 units/s gives 1.7), and a
    /// zero direction stops the loop with the stop clip, unless GameLogic's
    /// disableMovementSoundStop keeps it running. The loop is at half volume on the ground and
    /// fades to a quarter in the air. userInput does not change the sounds.
    /// </summary>
    public void OnMoveChar(Vector3 dir, bool userInput, float speed, bool onGround)
    {
        if (!onGround && audioMoveIdle.volume > 0.25f)
        {
            audioMoveIdle.volume = Mathf.Clamp(audioMoveIdle.volume - Time.deltaTime, 0.25f, 0.5f);
        }
        else if (onGround && audioMoveIdle.volume < 0.5f)
        {
            audioMoveIdle.volume = Mathf.Clamp(audioMoveIdle.volume + Time.deltaTime, 0.25f, 0.5f);
        }

        if (!Mathf.Approximately(dir.x, 0f) || !Mathf.Approximately(dir.z, 0f))
        {
            if (!didPlayStartSound)
            {
                didPlayStartSound = true;
                audioMoveStart.Play();
            }
            else if (!audioMoveStart.isPlaying && !audioMoveIdle.isPlaying)
            {
                audioMoveIdle.Play();
            }
            else if (audioMoveIdle.isPlaying)
            {
                audioMoveIdle.pitch = 1f + speed * 0.07f;
            }
        }
        else if (didPlayStartSound && (GameLogic.Instance == null || !GameLogic.Instance.disableMovementSoundStop))
        {
            if (audioMoveIdle.isPlaying)
            {
                audioMoveIdle.Stop();
                audioMoveStop.Play();
            }

            didPlayStartSound = false;
        }
    }
}
