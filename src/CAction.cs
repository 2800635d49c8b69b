/*
 * Holds a target, action type, icon and vertical offset for an action, plus enabled and completed
 * flags set through its two methods.
 */
using System;
using UnityEngine;

[Serializable]
public class CAction : MonoBehaviour
{
	public GameObject targetObject;
	public ActionType actionType;
	public Sprite actionIcon;

	[Space]
	[ReadOnly]
	public bool isActionCompleted;

	[ReadOnly]
	public bool isActionEnabled;

	[Space]
	public float offsetY;

	public void OnEnableAction(bool value)
	{
		isActionEnabled = value;
	}

	public void OnCompleteAction()
	{
		isActionCompleted = true;
	}
}
