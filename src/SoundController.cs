/*
 * Limits repeats of a sound by tracking each allowed clip name with its remaining play time.
 * CanPlaySound counts live entries of that name and records a new one when it allows playback;
 * Update counts every entry down by frame time and drops expired ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundController : MonoBehaviour
{
	[System.Serializable]
	public class SoundCheck
	{
		public float timeLeft;

		public string clipName = "";

		public SoundCheck(string _name, float _length)
		{
			clipName = _name;
			timeLeft = _length;
		}
	}

	private List<SoundCheck> listOfActiveSounds = new List<SoundCheck>();

	public static SoundController Instance { get; private set; }

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			Object.DontDestroyOnLoad(this);
		}
		else
		{
			Object.Destroy(this);
		}
	}

	/// <summary>
	/// Refuses with more than five live copies, or with more than one when the last matching entry
	/// started under 0.4 s ago, worked out as soundLength minus its time left. Two copies, the last
	/// with 1.8 s left of a 2 s clip: started 0.2 s ago, so refused.
	/// </summary>
	public bool CanPlaySound(string soundName, float soundLength)
	{
		int copies = 0;
		float lastStartAgo = 9999f;
		for (int i = 0; i < listOfActiveSounds.Count; i++)
		{
			if (listOfActiveSounds[i].clipName == soundName)
			{
				lastStartAgo = soundLength - listOfActiveSounds[i].timeLeft;
				copies++;
			}
		}
		if (copies > 1 && lastStartAgo < 0.4f)
		{
			return false;
		}
		if (copies > 5)
		{
			return false;
		}
		listOfActiveSounds.Add(new SoundCheck(soundName, soundLength));
		return true;
	}

	private void Update()
	{
		for (int i = 0; i < listOfActiveSounds.Count; i++)
		{
			listOfActiveSounds[i].timeLeft -= Time.deltaTime;
			if (listOfActiveSounds[i].timeLeft <= 0f)
			{
				listOfActiveSounds.RemoveAt(i);
				i--;
			}
		}
	}
}
