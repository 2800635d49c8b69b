/*
 * Screen-space UI version of a tutorial button prompt, driving a TextMeshProUGUI label and Image
 * components for the icon, its background and its tinted foreground. Each icon setter checks its
 * own reference, so a prefab may leave the icon, background or foreground unassigned, while the
 * text label must be set. The width reported here depends on the visual shape chosen in the base
 * class.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialActionButton2D:TutorialActionButtonBase
{
    
    [Header("2D")]
    [SerializeField] private TextMeshProUGUI text = null;
    [Space(5)]
    [SerializeField] private Image actionIcon = null;
    [Space(5)]
    [SerializeField] private Image iconBackground = null;
    [SerializeField] private Image iconForeround = null;
    
    public override void OnSetText(string value, Color color = default(Color), Vector2 offest = default)
    {
        base.OnSetText(value, color, offest);
        text.text = value;
        text.color = color;
        // A null or empty value hides the label object entirely.
        text.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }
    
    public override Sprite OnGetIcon()
    {
        if (actionIcon != null)
        {
            return actionIcon.sprite;
        }

        return null;
    }

    public override void OnSetIcon(Sprite value)
    {
        if (actionIcon != null)
        {
            actionIcon.sprite = value;
            // Passing null hides the icon object instead of drawing an empty image.
            actionIcon.gameObject.SetActive(value != null);
        }
    }

    public override void OnSetForegroundColor(Color value)
    {
        if (iconForeround != null)
        {
            iconForeround.color = value;
        }
    }

    public override void OnSetForeground(bool visible)
    {
        if (iconBackground != null)
        {
            iconBackground.gameObject.SetActive(visible);
        }

        if (iconForeround != null)
        {
            iconForeround.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Fixed background shapes return set widths: 58 for a circle or small rectangle, 72 for wide
    /// and 140 for ultra wide. Any other visual sizes to the label's preferred width, so it grows
    /// with the text.
    /// </summary>
    public override float OnCalculateWidth()
    {
        if (visual == ButtonVisualBack.circle || visual == ButtonVisualBack.rectSmall)
        {
            return 58;
        }
        else if(visual == ButtonVisualBack.rectWide)
        {
            return 72;
        }
        else if (visual == ButtonVisualBack.rectUltraWide)
        {
            return 140;
        }
        return text.preferredWidth;
    }
}
