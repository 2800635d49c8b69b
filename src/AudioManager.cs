/*
 * Plays pooled sound effects and fades a single music track in and out, as a persistent singleton
 * reached through instance. Sound calls use the first idle source in possibleSoundSources and fall
 * back to PlayOneShot on backupSource when every pooled source is busy, so sounds overlap instead
 * of being dropped. A music request made while a track plays only records the target and sets a
 * fade-out flag. Update then lowers the volume, stops the track and calls OnPlayMusic again, which
 * starts the new clip from the faded-out volume and raises it to musicVolume.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance{get;private set;}

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    public AudioMixer soundMixer;

    #region Sounds
    [System.Serializable]
	public class GlobalSound
	{
		public AudioClip clip;
		public SoundType type;
		public Vector2 pitch;
		public float volume;
	}
	public List<GlobalSound> soundList = new List<GlobalSound>();
	/// <summary>
	/// Scratch list reused by the type-based overload to hold the matching entries, cleared at the
	/// start of each call.
	/// </summary>
	private List<GlobalSound> possibleList = new List<GlobalSound>();

	[SerializeField] private AudioSource backupSource = null;
	[SerializeField] private List<AudioSource> possibleSoundSources = new List<AudioSource>();

	private bool didFindValidSource;

	/// <summary>
	/// A volume of -1 means use soundVolume. Pitch is chosen uniformly between _pitch.x and
	/// _pitch.y, so (0.9, 1.1) gives any pitch in that range.
	/// </summary>
	public void OnPlaySound(AudioClip _clip, Vector2 _pitch, float _volume = -1f)
	{
		didFindValidSource = false;

		for (int i = 0; i < possibleSoundSources.Count; i++)
		{
			if (!possibleSoundSources[i].isPlaying)
			{
				didFindValidSource = true;

				possibleSoundSources[i].clip = _clip;
				possibleSoundSources[i].volume = _volume == -1 ? soundVolume : _volume;
				possibleSoundSources[i].pitch = Random.Range(_pitch.x, _pitch.y);
				possibleSoundSources[i].Play();

				break;
			}
		}
		
		if (!didFindValidSource)
		{
			// PlayOneShot leaves backupSource's pitch unchanged, so the random pitch applies only
			// when a pooled source plays the clip.
			backupSource.PlayOneShot(_clip, _volume != -1f ? _volume : soundVolume);
		}
    }

    /// <summary>
    /// Here a volume of 0, the default, means use the entry's own volume rather than soundVolume.
    /// If no entry has the given type, nothing plays.
    /// </summary>
    public void OnPlaySound(SoundType type, float volume = 0f)
    {
        possibleList.Clear();

        didFindValidSource = false;

        for (int i = 0; i < soundList.Count; i++)
        {
            if (soundList[i].type == type)
            {
                possibleList.Add(soundList[i]);
            }
        }
        if (possibleList.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so with three matches picked is
            // 0, 1 or 2.
            int picked = Random.Range(0, possibleList.Count);

            for (int k = 0; k < possibleSoundSources.Count; k++)
            {
                if (!possibleSoundSources[k].isPlaying)
                {
                    didFindValidSource = true;

                    possibleSoundSources[k].clip = possibleList[picked].clip;
                    possibleSoundSources[k].volume = volume == 0 ? possibleList[picked].volume : volume;
                    possibleSoundSources[k].pitch = Random.Range(possibleList[picked].pitch.x, possibleList[picked].pitch.y);
                    possibleSoundSources[k].Play();

                    break;
                }
            }
			
			if (!didFindValidSource)
			{
				backupSource.PlayOneShot(possibleList[picked].clip, volume == 0 ? possibleList[picked].volume : volume);
			}
		}
    }
    #endregion

    #region Music
	[Space(5)]
	[Header("Music")]
	[SerializeField] private AudioSource musicSource = null;
	[System.Serializable]
	public class GlobalMusic
	{
		public AudioClip clip;
		public MusicType type;
	}
	/// <summary>
	/// Update checks fadeMusicOut first, so a fade-in in progress pauses while a fade-out runs.
	/// </summary>
	private bool fadeMusicOut, fadeMusicIn;
	public List<GlobalMusic> musicList = new List<GlobalMusic>();
	private MusicType wantedMusicType;
	
	public void OnStopMusic()
	{
		fadeMusicOut = true;
		// None tells Update not to start anything once the fade-out ends.
		wantedMusicType = MusicType.None;
	}

    public void OnPlayMusic(MusicType type, float volume = 1f)
    {
        // Stored even when the clip is deferred, so the restart from Update reuses this volume.
        musicVolume = volume;
        if (musicSource.isPlaying)
        {
            wantedMusicType = type;
            fadeMusicOut = true;
            return;
        }
        for (int i = 0; i < musicList.Count; i++)
        {
            if (musicList[i].type == type)
            {
                fadeMusicIn = true;
                // Only this intro track plays once, and every other type loops.
                if (type == MusicType.IntroZone1Level0)
                {
                    musicSource.loop = false;
                }
                else
                {
                    musicSource.loop = true;
                }
                musicSource.clip = musicList[i].clip;
                musicSource.Play();
                return;
            }
        }
    }
    private void Update()
    {
        if (fadeMusicOut)
        {
            // Volume drops by scaled deltaTime, so a track at volume 1 fades out in about one
            // second and stalls while time is paused.
            musicSource.volume -= Time.deltaTime;
            if (musicSource.volume <= 0f)
            {
                fadeMusicOut = false;
                musicSource.Stop();
                if (wantedMusicType != MusicType.None)
                {
                    OnPlayMusic(wantedMusicType, musicVolume);
                }
            }
        }
        else
        {
            if (fadeMusicIn)
            {
                musicSource.volume += Time.deltaTime;
                if (musicSource.volume >= musicVolume)
                {
                    // Clamping removes the last frame's overshoot so the volume ends at exactly
                    // the requested level.
                    musicSource.volume = musicVolume;
                    fadeMusicIn = false;
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// These are the defaults for the sound overloads and the fade-in target, and they are hidden
    /// from the inspector.
    /// </summary>
    [HideInInspector] public float musicVolume = 1f;
    [HideInInspector] public float soundVolume = 1f;

    
}
