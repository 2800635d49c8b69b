using UnityEngine;
using TMPro;

/// <summary>
/// One zone card of the main menu's zone list. The button's mainIndex is the zone id.
/// </summary>
[System.Serializable]
public class ZoneSelectData
{
    public SimpleButton zoneButton;
    public GameObject lockedHolder;
    public TextMeshProUGUI levelsText;
    public TextMeshProUGUI tasksText;
}
