/*
 * Puts a localized string and the matching font on the TextMeshPro component of the same
 * GameObject each time it is enabled, using the UI variant when both exist; OnForceUpdate
 * reapplies it on demand.
 */
using TMPro;
using UnityEngine;

public class LocalizationNode : MonoBehaviour
{
	[SerializeField]
	private LanguageFontStyle style;

	[SerializeField]
	private string value = "";

	private TextMeshProUGUI textMesh2D;

	private TextMeshPro textMesh3D;

	private void Awake()
	{
		textMesh2D = GetComponent<TextMeshProUGUI>();
		textMesh3D = GetComponent<TextMeshPro>();
	}

	private void OnEnable()
	{
		if (textMesh2D != null)
		{
			LocalizationManager.OnSetValue(textMesh2D, value, style);
		}
		else if (textMesh3D != null)
		{
			LocalizationManager.OnSetValue(textMesh3D, value, style);
		}
	}

	public void OnForceUpdate()
	{
		OnEnable();
	}
}
