using UnityEngine;
using TMPro;

/// <summary>
/// One level row of the main menu's level list. The button's mainIndex is the level id.
/// </summary>
[System.Serializable]
public class ZoneLevelData
{
    public SimpleButton button;
    public GameObject lockedHolder;
    public TextMeshProUGUI tasksText;
    public TextMeshProUGUI percentText;
}
