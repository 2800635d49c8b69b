using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The main menu's level list of one zone: each row shows whether the level is locked, its tasks
/// done and its percent. The selected level lists its task hints, and the selected task is marked.
/// </summary>
public class ZoneLevelSelect : MonoBehaviour
{
    public Canvas canvas;
    public List<ZoneLevelData> possibleLevels = new List<ZoneLevelData>();

    [HideInInspector]
    public int currentZoneID;
    [HideInInspector]
    public int currentLevelID;
    [HideInInspector]
    public int currentTaskID;
    [HideInInspector]
    public bool isHelperTasksVisible;

    [Space(5)]
    [SerializeField] private GameObject hintsHolder;
    [SerializeField] private List<TextMeshProUGUI> taskHints = new List<TextMeshProUGUI>();
    [SerializeField] private Color hintColor = Color.white;
    [SerializeField] private Color hintSelectedColor = Color.white;

    /// <summary>
    /// Rows past the zone's levels are hidden. The level selected before stays selected.
    /// </summary>
    public void OnParseZone(int zoneID)
    {
        currentZoneID = zoneID;
        int levelCount = LevelDataManager.instance.OnGetZoneLevelCount(zoneID);
        foreach (ZoneLevelData zLevel in possibleLevels)
        {
            int levelID = zLevel.button.mainIndex;
            zLevel.button.gameObject.SetActive(levelID < levelCount);
            if (levelID >= levelCount) continue;
            zLevel.button.fadeIn = levelID == currentLevelID;
            zLevel.lockedHolder.SetActive(!GameProgress.Instance.isLevelAvailable(zoneID, levelID));
            zLevel.tasksText.text = GameProgress.Instance.OnGetLevelProgress(zoneID, levelID);
            zLevel.percentText.text = GameProgress.Instance.OnGetLevelCompletdProcent(zoneID, levelID);
        }
        OnActivateLevel(possibleLevels[currentLevelID]);
    }

    /// <summary>
    /// Fills the hint lines with the level's task descriptions and starts on its first task.
    /// </summary>
    public void OnActivateLevel(ZoneLevelData level)
    {
        currentLevelID = level.button.mainIndex;
        currentTaskID = 0;
        int taskCount = LevelDataManager.instance.OnGetZoneLevelTaskCount(currentZoneID, currentLevelID);
        for (int i = 0; i < taskHints.Count; i++)
        {
            TaskInfo task = (i < taskCount) ? LevelDataManager.instance.OnGetLevelTask(currentZoneID, currentLevelID, i) : null;
            taskHints[i].gameObject.SetActive(task != null);
            taskHints[i].text = (task != null) ? LocalizationManager.OnGetValue(task.desc) : "";
        }
        OnRefreshHints();
    }

    public void OnShowTaskHint(int taskID)
    {
        currentTaskID = taskID;
        OnShowAllLevelHints();
    }

    public void OnShowAllLevelHints()
    {
        isHelperTasksVisible = true;
        OnRefreshHints();
    }

    public void OnHideAllLevelHints()
    {
        isHelperTasksVisible = false;
        OnRefreshHints();
    }

    public void OnExitLevelSelect()
    {
        currentTaskID = 0;
        OnHideAllLevelHints();
    }

    private void OnRefreshHints()
    {
        hintsHolder.SetActive(isHelperTasksVisible);
        for (int i = 0; i < taskHints.Count; i++)
        {
            taskHints[i].color = (i == currentTaskID) ? hintSelectedColor : hintColor;
        }
    }
}
