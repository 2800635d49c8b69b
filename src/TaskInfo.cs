using UnityEngine;

/// <summary>
/// One task of a level, as LevelDataManager reads it from Data/LevelData. TaskController matches
/// a reported task on type and objType, and counts it done once the amount reaches amountReq.
/// </summary>
[System.Serializable]
public class TaskInfo
{
    public int id;
    public Sprite icon;
    public bool isMain;

    /// <summary>
    /// With sumAmount the reported amounts add up, otherwise the latest one replaces the stored
    /// value.
    /// </summary>
    public int amountReq = 1;
    public bool sumAmount;

    /// <summary>
    /// A localisation key.
    /// </summary>
    public string desc;

    /// <summary>
    /// The HUD slot the task is shown in; -1 takes the first free slot.
    /// </summary>
    public int sortingIndex = -1;

    public TaskType type;
    public TaskObjectType objType;
}
