/*
 * Holds one scene-persistent instance that carries a zone index shared through the static
 * Instance.
 */
using UnityEngine;

public class Globals : MonoBehaviour
{
    public static Globals Instance { get; private set; }

    [HideInInspector]
    public int showZoneIDLevels = -1;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this);
        }
    }
}
