/*
 * Shows exactly one of two heads: the pumpkin when settings enable it, and otherwise the robot,
 * including when no SettingsController exists.
 */
using UnityEngine;

public class PlayerOutfit : MonoBehaviour
{
	[SerializeField]
	private GameObject RobotHead;
	[SerializeField]
	private GameObject PumkinHead;

	private void Start()
	{
		OnRefreshOutfit();
	}

	public void OnRefreshOutfit()
	{
		bool pumpkinEnabled = false;
		if (SettingsController.Instance)
		{
			pumpkinEnabled = SettingsController.Instance.IsPumpkinEnabled();
		}
		RobotHead.SetActive(!pumpkinEnabled);
		PumkinHead.SetActive(pumpkinEnabled);
	}
}
