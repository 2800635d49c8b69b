/*
 * Keeps one persistent instance that loads a semicolon-separated table from Resources at startup,
 * stores one string dictionary per language code, and gives TextMeshPro components both the
 * translated text and the font set up for the active language and style. Static entry points go
 * through the instance property, so callers never hold a reference. The active language code picks
 * the dictionary read in GetLocalizedValue. Through currentSettings it also picks the font list
 * scanned by OnGetCurrentFontSetting, and ChangeLanguage updates both together by stepping through
 * the inspector-ordered fontSettings list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
	/// <summary>
	/// One inspector entry per language; lang must equal a code used by currentLANGUAGE, such as
	/// "ENG" or "RU", to be found, and listOfData holds one font entry per style.
	/// </summary>
	[System.Serializable]
	public class LanguageSettings
	{
		public string lang = "";

		[Space(5f)]
		public List<LanguageFontSettings> listOfData = new List<LanguageFontSettings>();
	}

	/// <summary>
	/// Font asset and optional material for one LanguageFontStyle; a null material leaves the text
	/// component's material in place when the font is swapped.
	/// </summary>
	[System.Serializable]
	public class LanguageFontSettings
	{
		public LanguageFontStyle fontStyle;

		public TMP_FontAsset font;

		public Material material;
	}

	/// <summary>
	/// Its order defines the cycle ChangeLanguage steps through, wrapping at both ends.
	/// </summary>
	[SerializeField]
	private List<LanguageSettings> fontSettings = new List<LanguageSettings>();

	/// <summary>
	/// Code of the active language; it selects the dictionary in GetLocalizedValue and is the value
	/// searched for in fontSettings.
	/// </summary>
	private string currentLANGUAGE = "ENG";

	/// <summary>
	/// Entry of fontSettings whose lang matched currentLANGUAGE; the font methods read its
	/// listOfData directly, so it must be set before any OnSet call.
	/// </summary>
	private LanguageSettings currentSettings;

	private static LocalizationManager _instance;

	/// <summary>
	/// One dictionary per language code, keyed by the first column of the table;
	/// OnLoadLocalizationFile fills the ENG, RU, LV and JP dictionaries from columns 1, 2, 6 and 7.
	/// </summary>
	private Dictionary<string, string> localizedText_ENG = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_RU = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_SP = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_IT = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_DE = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_CHT = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_FR = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_BR = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_KO = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_CHS = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_JP = new Dictionary<string, string>();

	private Dictionary<string, string> localizedText_LV = new Dictionary<string, string>();

	/// <summary>
	/// If no instance exists, it logs an error and creates a GameObject with this component; Awake
	/// runs inside AddComponent, assigns _instance and loads the table before the getter returns
	/// it.
	/// </summary>
	public static LocalizationManager instance
	{
		get
		{
			if (_instance == null)
			{
				Debug.LogError("<b> CREATING NEW LOCALIZTION MANAGER </b>");
				new GameObject("LocalizationMaanger").AddComponent<LocalizationManager>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The first instance registers itself and loads the text once; a later duplicate destroys its
	/// own GameObject.
	/// </summary>
	private void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			OnLoadLocalizationFile();
		}
		else if (_instance != this)
		{
			Object.Destroy(base.gameObject);
		}
		// Runs for every instance, so the registered one survives scene loads.
		Object.DontDestroyOnLoad(base.gameObject);
	}

	/// <summary>
	/// Changes language only in development builds; in other builds the call does nothing.
	/// </summary>
	public static void OnChangeLanguage(int index)
	{
		if (Debug.isDebugBuild)
		{
			instance.ChangeLanguage(index);
		}
	}

	public static string CurrentLanguage()
	{
		return instance.currentLANGUAGE;
	}

	/// <summary>
	/// Finds the entry for the current code and moves index places along fontSettings, wrapping
	/// past the end to entry 0 and below zero to the last entry. With four entries and the current
	/// one at position 3, index 1 gives 4, out of range, so entry 0 is chosen; at position 0, index
	/// -1 picks entry 3. A step that overshoots by more than one still lands on entry 0 or the last
	/// entry.
	/// </summary>
	private void ChangeLanguage(int index)
	{
		for (int i = 0; i < fontSettings.Count; i++)
		{
			if (fontSettings[i].lang != currentLANGUAGE)
			{
				continue;
			}
			if (i + index >= fontSettings.Count)
			{
				currentSettings = fontSettings[0];
				break;
			}
			if (i + index < 0)
			{
				currentSettings = fontSettings[fontSettings.Count - 1];
				break;
			}
			currentSettings = fontSettings[i + index];
			break;
		}
		// When no entry matches the current code, currentSettings keeps its previous value and the
		// code is taken from it.
		currentLANGUAGE = currentSettings.lang;
	}

	private void OnLoadLocalizationFile()
	{
		currentLANGUAGE = "ENG";
		// Maps the system language to a code; languages without a case keep "ENG".
		switch (Application.systemLanguage)
		{
		case SystemLanguage.Russian:
			currentLANGUAGE = "RU";
			break;
		case SystemLanguage.Spanish:
			currentLANGUAGE = "SP";
			break;
		case SystemLanguage.Italian:
			currentLANGUAGE = "IT";
			break;
		case SystemLanguage.German:
			currentLANGUAGE = "DE";
			break;
		case SystemLanguage.ChineseTraditional:
			currentLANGUAGE = "CHT";
			break;
		case SystemLanguage.French:
			currentLANGUAGE = "FR";
			break;
		case SystemLanguage.Portuguese:
			currentLANGUAGE = "BR";
			break;
		case SystemLanguage.Korean:
			currentLANGUAGE = "KO";
			break;
		case SystemLanguage.ChineseSimplified:
			currentLANGUAGE = "CHS";
			break;
		case SystemLanguage.Japanese:
			currentLANGUAGE = "JP";
			break;
		case SystemLanguage.Latvian:
			currentLANGUAGE = "LV";
			break;
		}
		// The code is set to "ENG" here whatever the switch chose, so the font settings and later
		// lookups start from the English entry.
		currentLANGUAGE = "ENG";
		foreach (LanguageSettings fontSetting in fontSettings)
		{
			if (fontSetting.lang == currentLANGUAGE)
			{
				currentSettings = fontSetting;
				break;
			}
		}
		// Row 0 is skipped as a header. Each later row is trimmed, has "<br>" turned into a
		// newline and is split on ';', so "KEY;Hello;…" adds "KEY" to each filled dictionary with
		// its column's text, or "" for an empty column. Rows with an empty first field, such as
		// the blank line after a trailing newline, are skipped. A row with fewer than eight fields
		// throws IndexOutOfRangeException, and a repeated key throws ArgumentException from
		// Dictionary.Add.
		TextAsset textAsset = Resources.Load<TextAsset>("Data/Localisation");
		string[] lines = textAsset.text.Split('\n');
		for (int i = 1; i < lines.Length; i++)
		{
			string line = lines[i].Trim().Replace("<br>", "\n");
			string[] fields = line.Split(';');
			if (!string.IsNullOrEmpty(fields[0]))
			{
				localizedText_ENG.Add(fields[0], (!string.IsNullOrEmpty(fields[1])) ? fields[1] : "");
				localizedText_RU.Add(fields[0], (!string.IsNullOrEmpty(fields[2])) ? fields[2] : "");
				localizedText_LV.Add(fields[0], (!string.IsNullOrEmpty(fields[6])) ? fields[6] : "");
				localizedText_JP.Add(fields[0], (!string.IsNullOrEmpty(fields[7])) ? fields[7] : "");
			}
		}
	}

	public static string OnGetValue(string key)
	{
		return instance.GetLocalizedValue(key);
	}

	/// <summary>
	/// A missing key, an empty stored value or an unknown code all return the key in brackets, so
	/// "MAIN_OFF" without text shows as "[MAIN_OFF]".
	/// </summary>
	private string GetLocalizedValue(string key)
	{
		string str = "";
		switch (currentLANGUAGE)
		{
		case "ENG":
			str = (localizedText_ENG.ContainsKey(key) ? localizedText_ENG[key] : "");
			break;
		case "RU":
			str = (localizedText_RU.ContainsKey(key) ? localizedText_RU[key] : "");
			break;
		case "SP":
			str = (localizedText_SP.ContainsKey(key) ? localizedText_SP[key] : "");
			break;
		case "IT":
			str = (localizedText_IT.ContainsKey(key) ? localizedText_IT[key] : "");
			break;
		case "DE":
			str = (localizedText_DE.ContainsKey(key) ? localizedText_DE[key] : "");
			break;
		case "CHT":
			str = (localizedText_CHT.ContainsKey(key) ? localizedText_CHT[key] : "");
			break;
		case "FR":
			str = (localizedText_FR.ContainsKey(key) ? localizedText_FR[key] : "");
			break;
		case "BR":
			str = (localizedText_BR.ContainsKey(key) ? localizedText_BR[key] : "");
			break;
		case "KO":
			str = (localizedText_KO.ContainsKey(key) ? localizedText_KO[key] : "");
			break;
		case "CHS":
			str = (localizedText_CHS.ContainsKey(key) ? localizedText_CHS[key] : "");
			break;
		case "JP":
			str = (localizedText_JP.ContainsKey(key) ? localizedText_JP[key] : "");
			break;
		case "LV":
			str = (localizedText_LV.ContainsKey(key) ? localizedText_LV[key] : "");
			break;
		}
		if (string.IsNullOrEmpty(str))
		{
			str = "[" + key + "]";
		}
		return str;
	}

	/// <summary>
	/// The current language's listOfData must hold an entry for fontStyle, because the returned
	/// setting is read without a null check. The material is only replaced together with a font
	/// change, so a text that already uses the right font keeps its material.
	/// </summary>
	public static void OnSetValue(TextMeshProUGUI textMesh, string key, LanguageFontStyle fontStyle = LanguageFontStyle.none)
	{
		LanguageFontSettings languageFontSettings = instance.OnGetCurrentFontSetting(fontStyle);
		if (textMesh.font != languageFontSettings.font)
		{
			textMesh.font = languageFontSettings.font;
			if (languageFontSettings.material != null)
			{
				textMesh.fontMaterial = languageFontSettings.material;
			}
		}
		textMesh.text = instance.GetLocalizedValue(key);
	}

	/// <summary>
	/// Same steps as the TextMeshProUGUI overload, for world-space TextMeshPro.
	/// </summary>
	public static void OnSetValue(TextMeshPro textMesh, string key, LanguageFontStyle fontStyle = LanguageFontStyle.none)
	{
		LanguageFontSettings languageFontSettings = instance.OnGetCurrentFontSetting(fontStyle);
		if (textMesh.font != languageFontSettings.font)
		{
			textMesh.font = languageFontSettings.font;
			if (languageFontSettings.material != null)
			{
				textMesh.fontMaterial = languageFontSettings.material;
			}
		}
		textMesh.text = instance.GetLocalizedValue(key);
	}

	/// <summary>
	/// Applies the language font like OnSetValue but writes a string the caller already prepared,
	/// skipping the lookup.
	/// </summary>
	public static void OnSetStringTranslated(TextMeshProUGUI textMesh, string convertedStr, LanguageFontStyle fontStyle = LanguageFontStyle.none)
	{
		LanguageFontSettings languageFontSettings = instance.OnGetCurrentFontSetting(fontStyle);
		if (textMesh.font != languageFontSettings.font)
		{
			textMesh.font = languageFontSettings.font;
			if (languageFontSettings.material != null)
			{
				textMesh.fontMaterial = languageFontSettings.material;
			}
		}
		textMesh.text = convertedStr;
	}

	public static void OnSetStringTranslated(TextMeshPro textMesh, string convertedStr, LanguageFontStyle fontStyle = LanguageFontStyle.none)
	{
		LanguageFontSettings languageFontSettings = instance.OnGetCurrentFontSetting(fontStyle);
		if (textMesh.font != languageFontSettings.font)
		{
			textMesh.font = languageFontSettings.font;
			if (languageFontSettings.material != null)
			{
				textMesh.fontMaterial = languageFontSettings.material;
			}
		}
		textMesh.text = convertedStr;
	}

	/// <summary>
	/// Returns the first entry in the current language's list whose style matches, or null when
	/// none does.
	/// </summary>
	private LanguageFontSettings OnGetCurrentFontSetting(LanguageFontStyle fontStyle)
	{
		foreach (LanguageFontSettings fontSetting in currentSettings.listOfData)
		{
			if (fontSetting.fontStyle == fontStyle)
			{
				return fontSetting;
			}
		}
		return null;
	}
}
