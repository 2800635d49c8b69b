/*
 * World-space version of the same tutorial prompt, using TextMeshPro text and SpriteRenderer
 * icons. The label is written to text and, when it is assigned, to a second copy in textAbove, and
 * both are placed at the same anchored offset. With no override of OnCalculateWidth, it reports
 * the base width of 64 whatever its visual.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialActionButton3D:TutorialActionButtonBase
{
    
    [Header("3D")]
    [SerializeField] private TextMeshPro text = null;
    [SerializeField] private TextMeshPro textAbove = null;
    [Space(5)]
    [SerializeField] private SpriteRenderer actionIcon = null;
    [Space(5)]
    [SerializeField] private SpriteRenderer iconBackground = null;
    [SerializeField] private SpriteRenderer iconForeround = null;

    public override void OnSetText(string value, Color color = default(Color), Vector2 offest = default)
    {
        base.OnSetText(value, color, offest);
        if (textAbove != null)
        {
            textAbove.text = value;
            textAbove.color = color;
            // The offset moves each label relative to its anchor, and the default (0,0) leaves it
            // on the anchor.
            textAbove.rectTransform.anchoredPosition = offest;
        }

        text.text = value;
        text.color = color;
        text.rectTransform.anchoredPosition = offest;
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
            // A null sprite disables the icon object.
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
}
