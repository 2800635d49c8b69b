using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The main menu's zone list: each card shows whether its zone is locked, its completed levels and
/// the tasks done in them.
/// </summary>
public class ZoneSelectHolder : MonoBehaviour
{
    public Canvas canvas;
    public List<ZoneSelectData> possibleZones = new List<ZoneSelectData>();

    /// <summary>
    /// Refreshes every card from GameProgress and highlights the selected zone. Cards past the
    /// zones in the data stay locked.
    /// </summary>
    public void OnUpdateZones(int selectedZone)
    {
        foreach (ZoneSelectData zData in possibleZones)
        {
            int zoneID = zData.zoneButton.mainIndex;
            bool hasData = zoneID < LevelDataManager.instance.OnGetZoneCount();
            zData.zoneButton.colorFadeIn = zoneID == selectedZone;
            zData.lockedHolder.SetActive(!hasData || !GameProgress.Instance.isZoneAvailable(zoneID));
            zData.levelsText.text = hasData ? GameProgress.Instance.OnGetZoneCompletedLevels(zoneID) + "/" + LevelDataManager.instance.OnGetZoneLevelCount(zoneID) : "";
            zData.tasksText.text = hasData ? GameProgress.Instance.OnGetZoneTasksCompleted(zoneID).ToString() : "";
        }
    }
}
