using System;
using UnityEngine;

/// <summary>
/// One robot clip and the sound type it plays for; a type may have several clips.
/// </summary>
[Serializable]
public class RobotSounds
{
    public RobotAudioType type;
    public AudioClip sound;
}
