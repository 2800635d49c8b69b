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

    private LevelData OnGetLevel(int zone, int level)
    {
        return data.zones[zone].levels[level];
    }

    public int OnGetZoneCount()
    {
        return data.zones.Count;
    }

    public int OnGetZoneLevelCount(int zone)
    {
        return data.zones[zone].levels.Count;
    }

    public int OnGetZoneLevelTaskCount(int zone, int level)
    {
        return OnGetLevel(zone, level).tasks.Count;
    }

    public TaskInfo OnGetLevelTask(int zone, int level, int index)
    {
        return OnGetLevel(zone, level).tasks[index];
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
        int count = 0;
        foreach (TaskInfo task in OnGetLevel(zone, level).tasks)
        {
            if (task.isMain == isMain)
            {
                count++;
            }
        }
        return count;
    }

    public int OnGetLevelSecretCount(int zone, int level)
    {
        return OnGetLevel(zone, level).secretCount;
    }
}
