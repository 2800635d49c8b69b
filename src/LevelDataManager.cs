using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton that holds the zones, their levels and each level's tasks. The data is loaded once,
/// in the Awake of the first instance, from Data/LevelData.
/// </summary>
public class LevelDataManager : MonoBehaviour
{
    /// <summary>
    /// The root of Data/LevelData: zones in order, zone i holding the scenes "level_Zi" + "L0"...
    /// </summary>
    [System.Serializable]
    public class GameLevelData
    {
        public List<ZoneData> zones = new List<ZoneData>();
    }

    [System.Serializable]
    public class ZoneData
    {
        public List<LevelData> levels = new List<LevelData>();
    }

    /// <summary>
    /// secretCount is the number of special items hidden in the level.
    /// </summary>
    [System.Serializable]
    public class LevelData
    {
        public int secretCount;
        public List<TaskInfo> tasks = new List<TaskInfo>();
    }

    private GameLevelData data = new GameLevelData();

    private static LevelDataManager _instance;

    public static LevelDataManager instance
    {
        // AddComponent on a new, active GameObject runs Awake at once, so _instance is set before
        // it is returned. The data needs no scene setup, so a manager made here is complete.
        get
        {
            if (_instance == null)
            {
                new GameObject("LevelDataManager").AddComponent<LevelDataManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The first instance claims the singleton and loads the data. Any later copy destroys its own
    /// GameObject.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            OnLoadLevelData();
        }
        else if (_instance != this)
        {
            Object.Destroy(base.gameObject);
        }
        Object.DontDestroyOnLoad(base.gameObject);
    }

    private void OnLoadLevelData()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("Data/LevelData");
        data = JsonUtility.FromJson<GameLevelData>(textAsset.text);
    }

    /// <summary>
    /// Returns null for a zone or level that does not exist.
    /// </summary>
    private LevelData OnGetLevel(int zone, int level)
    {
        if (zone < 0 || zone >= data.zones.Count || level < 0 || level >= data.zones[zone].levels.Count)
        {
            return null;
        }
        return data.zones[zone].levels[level];
    }

    public int OnGetZoneCount()
    {
        return data.zones.Count;
    }

    public int OnGetZoneLevelCount(int zone)
    {
        if (zone < 0 || zone >= data.zones.Count)
        {
            return 0;
        }
        return data.zones[zone].levels.Count;
    }

    public int OnGetZoneLevelTaskCount(int zone, int level)
    {
        LevelData levelData = OnGetLevel(zone, level);
        return levelData != null ? levelData.tasks.Count : 0;
    }

    public TaskInfo OnGetLevelTask(int zone, int level, int index)
    {
        LevelData levelData = OnGetLevel(zone, level);
        if (levelData == null || index < 0 || index >= levelData.tasks.Count)
        {
            return null;
        }
        return levelData.tasks[index];
    }

    /// <summary>
    /// Every task shows one hint, so this is the level's task count, main and side together.
    /// </summary>
    public int OnGetLevelHintCount(int zone, int level)
    {
        return OnGetZoneLevelTaskCount(zone, level);
    }

    public int OnGetMainTaskCount(int zone, int level)
    {
        return OnCountTasks(zone, level, true);
    }

    public int OnGetSideTaskCount(int zone, int level)
    {
        return OnCountTasks(zone, level, false);
    }

    private int OnCountTasks(int zone, int level, bool isMain)
    {
        LevelData levelData = OnGetLevel(zone, level);
        int count = 0;
        if (levelData != null)
        {
            foreach (TaskInfo task in levelData.tasks)
            {
                if (task.isMain == isMain)
                {
                    count++;
                }
            }
        }
        return count;
    }

    public int OnGetLevelSecretCount(int zone, int level)
    {
        LevelData levelData = OnGetLevel(zone, level);
        return levelData != null ? levelData.secretCount : 0;
    }
}
