using UnityEngine;

/// <summary>
/// The sky of one level (zoneID, levelID): the background light, point and ambient colours and
/// intensities.
/// </summary>
[System.Serializable]
public class SkySettings
{
    public int zoneID;
    public int levelID;

    [Space(5)]
    public Color skyLightColor = Color.white;
    public Color skyPointColor = Color.white;
    public Color skyAmbientColor = Color.white;

    [Space(5)]
    public float skyPointIntensity = 1f;
    public float skyAmbientIntensity = 1f;
}
