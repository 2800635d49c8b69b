using TMPro;
using UnityEngine;

/// <summary>
/// The hint line of one HUD task. TaskController sets fadeIn and fadeColor, and Update fades the
/// text's alpha towards fadeIn the way SimpleButton fades its image.
/// </summary>
public class GameTaskHint : MonoBehaviour
{
    public TextMeshProUGUI textField;

    [Space(3)]
    public bool fadeIn;
    public Color fadeColor;

    private float fadeValue;

    /// <summary>
    /// Unscaled time at 8 per second: a full fade takes 0.125 s, also while the game is paused.
    /// </summary>
    void Update()
    {
        if (fadeIn)
        {
            if (fadeValue != 1)
            {
                fadeValue += Time.unscaledDeltaTime * 8;
                if (fadeValue >= 1)
                {
                    fadeValue = 1;
                }
                fadeColor.a = fadeValue;
                textField.color = fadeColor;
            }
        }
        else
        {
            if (fadeValue != 0)
            {
                fadeValue -= Time.unscaledDeltaTime * 8;
                if (fadeValue <= 0)
                {
                    fadeValue = 0;
                }
                fadeColor.a = fadeValue;
                textField.color = fadeColor;
            }
        }
    }
}
