/*
 * Holds audio and graphics settings in a persistent singleton. Start loads them from a JSON file
 * in the persistent data path (volumes) and from PlayerPrefs (quality and toggles), and Save
 * writes both. Menu code cycles each graphics option through a testing field with the OnGet…
 * methods, which return the localized label to show; a testing field of -1 means untouched and
 * takes the live value on first use. OnChangeGraphics and OnChangeOther copy touched testing
 * values into the live state, apply them and save. Volume steps go to the audio mixer and are
 * saved at once.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;

public class SettingsController : MonoBehaviour
{
	/// <summary>
	/// Volumes are mixer attenuation in decibels from the steps 0, -3, -7, -12, -20 and -80; these
	/// three serialized fields are all that JsonUtility writes to and reads from the settings file.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	private int masterVolume;

	[SerializeField]
	[HideInInspector]
	private int musicVolume;

	[SerializeField]
	[HideInInspector]
	private int effectsVolume;

	/// <summary>
	/// Index into Screen.resolutions of the resolution in use.
	/// </summary>
	private int currentScreenResIndex = -1;

	/// <summary>
	/// Pending menu choices; -1 means untouched since the last reset, so OnChangeGraphics leaves
	/// that option alone.
	/// </summary>
	private int testingScreenResIndex = -1;

	private int testingFullScreen = -1;

	private int testingAntiAliasing = -1;

	private int testingVSync = -1;

	private int testingShadows = -1;

	/// <summary>
	/// Post-process and pumpkin flags, 1 on and 0 off; they are kept in PlayerPrefs, not in the
	/// JSON file.
	/// </summary>
	private int currentPostProcess = -1;

	private int testingPostProcess = -1;

	private int currentPumpkin = -1;

	private int testingPumpkin = -1;

	public static SettingsController Instance { get; private set; }

	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			UnityEngine.Object.DontDestroyOnLoad(this);
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void Start()
	{
		// Without a saved file, volumes start at 0 dB with post-process on and pumpkin off; the
		// mixer and QualitySettings are not touched on this path.
		if (!File.Exists(Application.persistentDataPath + "/settings"))
		{
			masterVolume = musicVolume = effectsVolume = 0;
			currentPostProcess = 1;
			currentPumpkin = 0;
			currentScreenResIndex = OnGetResIndex();
		}
		else
		{
			try
			{
				string json = File.ReadAllText(Application.persistentDataPath + "/settings");
				// Overwrites the serialized fields of this component. If the file can't be read
				// or parsed, the volumes keep their initial values and the catch restores the
				// rest from PlayerPrefs.
				JsonUtility.FromJsonOverwrite(json, this);
				OnSetSavedValues();
			}
			catch (Exception)
			{
				Debug.LogError("Failed to read saved settings - using defaults");
				OnSetSavedValues();
			}
		}
	}

	/// <summary>
	/// Returns the index of the first entry in Screen.resolutions matching the current width and
	/// height, or 0 when none matches; refresh rates are not compared.
	/// </summary>
	private int OnGetResIndex()
	{
		int count = Screen.resolutions.Length;
		int width = Screen.width;
		int height = Screen.height;
		for (int i = 0; i < count; i++)
		{
			if (Screen.resolutions[i].width == width && Screen.resolutions[i].height == height)
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Needs AudioManager.instance to exist. The PlayerPrefs defaults (post-process on, pumpkin
	/// off, 2x anti-aliasing, vsync off, shadow level 3) apply to keys never saved. testingShadows
	/// keeps the loaded level, so the next OnChangeGraphics applies it again.
	/// </summary>
	private void OnSetSavedValues()
	{
		AudioManager.instance.soundMixer.SetFloat("MasterVol", masterVolume);
		AudioManager.instance.soundMixer.SetFloat("MusicVol", musicVolume);
		AudioManager.instance.soundMixer.SetFloat("EffectsVol", effectsVolume);
		currentScreenResIndex = OnGetResIndex();
		currentPostProcess = PlayerPrefs.GetInt("GameSettings_PP", 1);
		currentPumpkin = PlayerPrefs.GetInt("GamePumpkin", 0);
		QualitySettings.antiAliasing = PlayerPrefs.GetInt("GameSettings_AA", 2);
		QualitySettings.vSyncCount = PlayerPrefs.GetInt("GameSettings_VSYNC", 0);
		testingShadows = PlayerPrefs.GetInt("GameSettings_SHADOWS", 3);
		OnInitShadowSettings(testingShadows);
	}

	/// <summary>
	/// Turns a mixer step into a slider percentage: -80 gives 0, -20 gives 20, -12 gives 40, -7
	/// gives 60, -3 gives 80, and any other value, 0 included, gives 100.
	/// </summary>
	private int convertVolumeToPercentage(int volumeInSettings)
	{
		if (volumeInSettings == -80)
		{
			return 0;
		}
		if (volumeInSettings == -20)
		{
			return 20;
		}
		if (volumeInSettings == -12)
		{
			return 40;
		}
		if (volumeInSettings == -7)
		{
			return 60;
		}
		if (volumeInSettings == -3)
		{
			return 80;
		}
		return 100;
	}

	/// <summary>
	/// testingPumpkin is not reset here.
	/// </summary>
	public void OnResetGraphicTesters()
	{
		testingScreenResIndex = -1;
		testingFullScreen = -1;
		testingAntiAliasing = -1;
		testingVSync = -1;
		testingShadows = -1;
		testingPostProcess = -1;
	}

	/// <summary>
	/// Cycles through 0, 2, 4, 8: increasing from 8 wraps to 0 and from any value outside the cycle
	/// goes to 2; decreasing from 0 or an outside value goes to 8. Returns the sample count as
	/// text, or the localized off label for 0.
	/// </summary>
	public string OnGetAntiAliasing(bool increase)
	{
		if (testingAntiAliasing == -1)
		{
			testingAntiAliasing = QualitySettings.antiAliasing;
		}
		if (increase)
		{
			if (testingAntiAliasing == 8)
			{
				testingAntiAliasing = 0;
			}
			else if (testingAntiAliasing == 4)
			{
				testingAntiAliasing = 8;
			}
			else if (testingAntiAliasing == 2)
			{
				testingAntiAliasing = 4;
			}
			else
			{
				testingAntiAliasing = 2;
			}
		}
		else if (testingAntiAliasing == 8)
		{
			testingAntiAliasing = 4;
		}
		else if (testingAntiAliasing == 4)
		{
			testingAntiAliasing = 2;
		}
		else if (testingAntiAliasing == 2)
		{
			testingAntiAliasing = 0;
		}
		else
		{
			testingAntiAliasing = 8;
		}
		if (testingAntiAliasing <= 0)
		{
			return LocalizationManager.OnGetValue("MAIN_OFF");
		}
		return testingAntiAliasing.ToString();
	}

	/// <summary>
	/// Maps the current quality to a 0–3 level, the inverse of OnInitShadowSettings: disabled is 0,
	/// High (or VeryHigh) 3, Medium 2 and Low 1.
	/// </summary>
	private int OnCalculateShadowValue()
	{
		int result = 0;
		ShadowQuality shadows = QualitySettings.shadows;
		ShadowResolution shadowResolution = QualitySettings.shadowResolution;
		if (shadows == ShadowQuality.Disable)
		{
			result = 0;
		}
		else if (shadowResolution >= ShadowResolution.High)
		{
			result = 3;
		}
		else if (shadowResolution == ShadowResolution.Medium)
		{
			result = 2;
		}
		else if (shadowResolution == ShadowResolution.Low)
		{
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Levels outside 0–3 change nothing.
	/// </summary>
	private void OnInitShadowSettings(int value)
	{
		if (value == 0)
		{
			QualitySettings.shadows = ShadowQuality.Disable;
			QualitySettings.shadowResolution = ShadowResolution.Low;
		}
		else if (value == 1)
		{
			QualitySettings.shadows = ShadowQuality.All;
			QualitySettings.shadowResolution = ShadowResolution.Low;
		}
		else if (value == 2)
		{
			QualitySettings.shadows = ShadowQuality.All;
			QualitySettings.shadowResolution = ShadowResolution.Medium;
		}
		else if (value == 3)
		{
			QualitySettings.shadows = ShadowQuality.All;
			QualitySettings.shadowResolution = ShadowResolution.High;
		}
	}

	/// <summary>
	/// 0 is off, 1 low, 2 medium, and any other value, -1 included, reads as high.
	/// </summary>
	public string OnGetShadowValue()
	{
		string key = ((testingShadows == 0) ? "MAIN_OFF" : ((testingShadows == 1) ? "MAIN_LOW" : ((testingShadows == 2) ? "MAIN_MED" : "MAIN_HIGH")));
		return LocalizationManager.OnGetValue(key);
	}

	/// <summary>
	/// Starts from the live quality when untouched and wraps within 0–3: 3 increased gives 0, 0
	/// decreased gives 3.
	/// </summary>
	public string OnGetShadow(bool increase)
	{
		if (testingShadows == -1)
		{
			testingShadows = OnCalculateShadowValue();
		}
		if (increase)
		{
			if (testingShadows + 1 > 3)
			{
				testingShadows = 0;
			}
			else
			{
				testingShadows++;
			}
		}
		else if (testingShadows - 1 < 0)
		{
			testingShadows = 3;
		}
		else
		{
			testingShadows--;
		}
		return OnGetShadowValue();
	}

	/// <summary>
	/// Cycles 0, 1, 2 with wrap-around; a nonzero count is shown as a number.
	/// </summary>
	public string OnGetVSync(bool increase)
	{
		if (testingVSync == -1)
		{
			testingVSync = QualitySettings.vSyncCount;
		}
		if (increase)
		{
			if (testingVSync + 1 > 2)
			{
				testingVSync = 0;
			}
			else
			{
				testingVSync++;
			}
		}
		else if (testingVSync - 1 < 0)
		{
			testingVSync = 2;
		}
		else
		{
			testingVSync--;
		}
		if (testingVSync != 0)
		{
			return testingVSync.ToString();
		}
		return LocalizationManager.OnGetValue("MAIN_OFF");
	}

	/// <summary>
	/// Only two values, so either direction flips between 0 and 1.
	/// </summary>
	public string OnGetFullscreen(bool increase)
	{
		if (testingFullScreen == -1)
		{
			testingFullScreen = (Screen.fullScreen ? 1 : 0);
		}
		if (increase)
		{
			if (testingFullScreen + 1 > 1)
			{
				testingFullScreen = 0;
			}
			else
			{
				testingFullScreen++;
			}
		}
		else if (testingFullScreen - 1 < 0)
		{
			testingFullScreen = 1;
		}
		else
		{
			testingFullScreen--;
		}
		return LocalizationManager.OnGetValue((testingFullScreen != 1) ? "MAIN_OFF" : "MAIN_ON");
	}

	/// <summary>
	/// With 5 resolutions, index 4 increased becomes 0 and index 0 decreased becomes 4. The clamp
	/// keeps the index in range if the list has changed length since the stored index was set; an
	/// empty list returns "Screen Error".
	/// </summary>
	public string OnGetResolution(bool increase)
	{
		int count = Screen.resolutions.Length;
		if (testingScreenResIndex == -1)
		{
			testingScreenResIndex = currentScreenResIndex;
		}
		if (increase)
		{
			if (testingScreenResIndex + 1 >= count)
			{
				testingScreenResIndex = 0;
			}
			else
			{
				testingScreenResIndex++;
			}
		}
		else if (testingScreenResIndex - 1 < 0)
		{
			testingScreenResIndex = count - 1;
		}
		else
		{
			testingScreenResIndex--;
		}
		if (Screen.resolutions.Length == 0)
		{
			return "Screen Error";
		}
		if (testingScreenResIndex > Screen.resolutions.Length - 1)
		{
			testingScreenResIndex = Screen.resolutions.Length - 1;
		}
		else if (testingScreenResIndex < 0)
		{
			testingScreenResIndex = 0;
		}
		return Screen.resolutions[testingScreenResIndex].width + "x" + Screen.resolutions[testingScreenResIndex].height;
	}

	/// <summary>
	/// Starts from the current size and fullscreen state and overrides only what the testers
	/// changed, so one Screen.SetResolution call applies both. The shadow level is applied whenever
	/// it is set, even if unchanged. MenuController.Instance must exist for the final refresh.
	/// </summary>
	public void OnChangeGraphics()
	{
		int width = Screen.width;
		int height = Screen.height;
		bool fullScreen = Screen.fullScreen;
		if (testingScreenResIndex != -1 && testingScreenResIndex != currentScreenResIndex)
		{
			currentScreenResIndex = testingScreenResIndex;
			width = Screen.resolutions[currentScreenResIndex].width;
			height = Screen.resolutions[currentScreenResIndex].height;
		}
		if (testingFullScreen != -1 && (testingFullScreen == 1) != Screen.fullScreen)
		{
			fullScreen = testingFullScreen == 1;
		}
		if (testingAntiAliasing != -1 && testingAntiAliasing != QualitySettings.antiAliasing)
		{
			QualitySettings.antiAliasing = testingAntiAliasing;
		}
		if (testingVSync != -1 && testingVSync != QualitySettings.vSyncCount)
		{
			QualitySettings.vSyncCount = testingVSync;
		}
		if (testingShadows != -1)
		{
			OnInitShadowSettings(testingShadows);
		}
		if (testingPostProcess != -1)
		{
			currentPostProcess = testingPostProcess;
		}
		Screen.SetResolution(width, height, fullScreen);
		OnResetGraphicTesters();
		Save();
		MenuController.Instance._menuMain.OnChangeResolution();
	}

	/// <summary>
	/// Commits the pumpkin choice, saves, and refreshes the PlayerOutfit under the menu; the tester
	/// keeps its value, so a later OnGetPumpkinStr goes on from it.
	/// </summary>
	public void OnChangeOther()
	{
		if (testingPumpkin != -1)
		{
			currentPumpkin = testingPumpkin;
		}
		Save();
		MenuController.Instance.GetComponentInChildren<PlayerOutfit>().OnRefreshOutfit();
	}

	/// <summary>
	/// An unknown type reads as 0 dB and so returns 100.
	/// </summary>
	public float OnGetSoundVolume(SoundVolumeType type)
	{
		int volumeInSettings = 0;
		if (type == SoundVolumeType.Master)
		{
			volumeInSettings = masterVolume;
		}
		else if (type == SoundVolumeType.Music)
		{
			volumeInSettings = musicVolume;
		}
		else if (type == SoundVolumeType.Effects)
		{
			volumeInSettings = effectsVolume;
		}
		return convertVolumeToPercentage(volumeInSettings);
	}

	/// <summary>
	/// Only two values, so either direction flips between 0 and 1, starting from the live flag.
	/// </summary>
	public string OnGetPostProcessStr(bool increase)
	{
		if (testingPostProcess == -1)
		{
			testingPostProcess = currentPostProcess;
		}
		if (increase)
		{
			if (testingPostProcess + 1 > 1)
			{
				testingPostProcess = 0;
			}
			else
			{
				testingPostProcess++;
			}
		}
		else if (testingPostProcess - 1 < 0)
		{
			testingPostProcess = 1;
		}
		else
		{
			testingPostProcess--;
		}
		return LocalizationManager.OnGetValue((testingPostProcess != 1) ? "MAIN_OFF" : "MAIN_ON");
	}

	public string OnGetPostProcessValue()
	{
		return LocalizationManager.OnGetValue((currentPostProcess != 1) ? "MAIN_OFF" : "MAIN_ON");
	}

	/// <summary>
	/// Any value of 1 or more counts as enabled, while the labels show on only for exactly 1.
	/// </summary>
	public bool IsPostProcessEnabled()
	{
		return currentPostProcess >= 1;
	}

	public string OnGetPumpkinStr(bool increase)
	{
		if (testingPumpkin == -1)
		{
			testingPumpkin = currentPumpkin;
		}
		if (increase)
		{
			if (testingPumpkin + 1 > 1)
			{
				testingPumpkin = 0;
			}
			else
			{
				testingPumpkin++;
			}
		}
		else if (testingPumpkin - 1 < 0)
		{
			testingPumpkin = 1;
		}
		else
		{
			testingPumpkin--;
		}
		return LocalizationManager.OnGetValue((testingPumpkin != 1) ? "MAIN_OFF" : "MAIN_ON");
	}

	public bool IsPumpkinEnabled()
	{
		return currentPumpkin >= 1;
	}

	public string OnGetPumpkinValue()
	{
		return LocalizationManager.OnGetValue((currentPumpkin != 1) ? "MAIN_OFF" : "MAIN_ON");
	}

	/// <summary>
	/// Increase means more attenuation: 0 becomes -3, then -7, -12, -20, -80, and -80 stays.
	/// Decrease goes back: -80 becomes -20, then -12, -7, -3, 0, and 0 stays. A value between steps
	/// moves by the ranges: -5 increased gives -12 and -5 decreased gives 0.
	/// </summary>
	private int OnGetVolumeForSettingsByInput(bool increase, int value)
	{
		if (increase)
		{
			if (value >= 0)
			{
				value = -3;
			}
			else if (value >= -3)
			{
				value = -7;
			}
			else if (value >= -7)
			{
				value = -12;
			}
			else if (value >= -12)
			{
				value = -20;
			}
			else
			{
				value = -80;
			}
		}
		else if (value <= -80)
		{
			value = -20;
		}
		else if (value <= -20)
		{
			value = -12;
		}
		else if (value <= -12)
		{
			value = -7;
		}
		else if (value <= -7)
		{
			value = -3;
		}
		else
		{
			value = 0;
		}
		return value;
	}

	/// <summary>
	/// A value of 0 or less steps the volume down towards -80 dB and a positive value up towards 0.
	/// For example, master at -7 with value -1 becomes -12 and returns 40. Each call saves.
	/// </summary>
	public float OnChangeSoundVolume(SoundVolumeType type, int value)
	{
		int volume = 0;
		if (type == SoundVolumeType.Master)
		{
			masterVolume = OnGetVolumeForSettingsByInput(value <= 0, masterVolume);
			volume = masterVolume;
			AudioManager.instance.soundMixer.SetFloat("MasterVol", volume);
		}
		else if (type == SoundVolumeType.Music)
		{
			musicVolume = OnGetVolumeForSettingsByInput(value <= 0, musicVolume);
			volume = musicVolume;
			AudioManager.instance.soundMixer.SetFloat("MusicVol", volume);
		}
		else if (type == SoundVolumeType.Effects)
		{
			effectsVolume = OnGetVolumeForSettingsByInput(value <= 0, effectsVolume);
			volume = effectsVolume;
			AudioManager.instance.soundMixer.SetFloat("EffectsVol", volume);
		}
		Save();
		return convertVolumeToPercentage(volume);
	}

	/// <summary>
	/// Sets the live flag directly, bypassing the tester, and saves.
	/// </summary>
	public void OnChangePostProcessValue(int value)
	{
		currentPostProcess = value;
		Save();
	}

	/// <summary>
	/// Shadows are stored as the 0–3 level read back from QualitySettings, so only applied settings
	/// are kept.
	/// </summary>
	public void Save()
	{
		string contents = JsonUtility.ToJson(this);
		File.WriteAllText(Application.persistentDataPath + "/settings", contents);
		PlayerPrefs.SetInt("GameSettings_AA", QualitySettings.antiAliasing);
		PlayerPrefs.SetInt("GameSettings_VSYNC", QualitySettings.vSyncCount);
		PlayerPrefs.SetInt("GameSettings_SHADOWS", OnCalculateShadowValue());
		PlayerPrefs.SetInt("GameSettings_PP", currentPostProcess);
		PlayerPrefs.SetInt("GamePumpkin", currentPumpkin);
	}
}
