using UnityEngine;

/// <summary>
/// How one controller button is drawn: its back shape, an icon for each axis direction (a missing
/// negative icon falls back to the positive one) and a text with its colour and offset.
/// </summary>
[System.Serializable]
public class ControllerDataMap
{
    public ButtonVisualBack visualHolder;
    public Sprite iconValuePositive;
    public Sprite iconValueNegative;

    public string fontValue;
    public Color fontColor;
    public Vector2 visualOffset;
}
