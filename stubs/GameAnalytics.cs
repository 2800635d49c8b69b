// Stand-in for GameAnalytics (the game's analytics wrapper): keeps the events it is given and writes each to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameAnalytics
{
    private static GameAnalytics instance;

    public static GameAnalytics Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameAnalytics();
            }
            return instance;
        }
    }

    /// <summary>
    /// The tracked events, oldest first.
    /// </summary>
    public readonly List<KeyValuePair<string, Dictionary<string, object>>> trackedEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

    public void OnTrackEvent(string name, Dictionary<string, object> data)
    {
        trackedEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(name, data));
        string values = data == null ? "" : string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value));
        Debug.Log("GameAnalytics: " + name + " {" + values + "}");
    }

    private static void ResetState()
    {
        instance = null;
    }
}
