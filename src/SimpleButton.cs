/*
 * Forwards clicks and hovers as two int-int UnityEvents carrying mainIndex and subIndex, and runs
 * up to three independent per-frame fades. The fades cover the alpha of fadeImage, a colour blend
 * on fadeImage, and a colour blend on a TextMeshPro label. Each fade advances at eight units per
 * second of unscaled time, so a full transition takes about 0.125 s and still runs while timeScale
 * is zero. This script reads fadeIn and colorFadeIn but never sets them, so other code or the
 * inspector chooses each fade's direction.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using TMPro;

public class SimpleButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

    [Space(5)]
    [Header("Images to manipulate")]
    public Image fadeImage;

    [Space(5)]
    [Header("Parametrs for action")]
    public int mainIndex;
    public int subIndex;

    [Space(3)]
    [Header("Fade image with alpha")]
    public bool alphaEnabled;
    public bool fadeIn;
    /// <summary>
    /// Alpha progress in the range 0 to 1, copied into fadeColor.a each frame until it reaches the
    /// target end.
    /// </summary>
    public float fadeValue;
    public Color fadeColor;

    [Space(3)]
    [Header("Fade image with colors")]
    [SerializeField] private bool colorEnabled;

    /// <summary>
    /// Progress shared by the image colour fade and the text fade. The image fade advances it when
    /// enabled; otherwise the text fade advances it itself.
    /// </summary>
    [HideInInspector]
    public float colorFadeValue;

    [Space(5)]
    [SerializeField] private bool overwriteColors;
    [ConditionalHide("overwriteColors", true)] public Color colorIn;
    [ConditionalHide("overwriteColors", true)] public Color colorOut;
    [ConditionalHide("overwriteColors", true)] public bool colorFadeIn;
    /// <summary>
    /// The last colour applied to fadeImage. Comparing it with the target stops further writes once
    /// the target is reached.
    /// </summary>
    [ConditionalHide("overwriteColors", true)] public Color colorCurrentValue;

    [Space(5)]
    [SerializeField] private bool textFade;
    [ConditionalHide("textFade", true)] [SerializeField] private TextMeshProUGUI textObject;
    [ConditionalHide("textFade", true)] [SerializeField] private Color textFadeInColor = Color.white;
    [ConditionalHide("textFade", true)] [SerializeField] private Color textFadeOutColor = Color.white;
    [ConditionalHide("textFade", true)] [SerializeField] private Color colorCurrentTextValue;

    [Space(5)]
    [Header("Callbacks")]
    public InputButton onClick;

    [Space(3)]
    public InputButton onOver;


    public void OnPointerClick(PointerEventData eventData){

        // Hover listeners are invoked before the click listeners, so anything prepared on hover
        // exists before the action runs.
        onOver.Invoke(mainIndex, subIndex);
        onClick.Invoke(mainIndex, subIndex);
    }

    public void OnPointerEnter(PointerEventData eventData) {

        onOver.Invoke(mainIndex, subIndex);

    }

    /// <summary>
    /// Exiting does nothing, so a fade only reverses when its direction flag is changed elsewhere.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData) {


    }

    void Update() {

        if (alphaEnabled) {

            if (fadeIn) {
                // Example: fadeValue 0.95 with a 0.01 s frame becomes 1.03, is clamped to 1, and
                // the next frame skips this block.
                if(fadeValue != 1) {
                    fadeValue += Time.unscaledDeltaTime * 8;
                    if (fadeValue >= 1) {
                        fadeValue = 1;
                    }
                    fadeColor.a = fadeValue;
                    fadeImage.color = fadeColor;
                }
            } else if(!fadeIn) {
                if(fadeValue != 0) {
                    fadeValue -= Time.unscaledDeltaTime * 8;
                    if (fadeValue <= 0) {
                        fadeValue = 0;
                    }
                    fadeColor.a = fadeValue;
                    fadeImage.color = fadeColor;
                }
            }
        }

        if (colorEnabled) {

            if (colorFadeIn) {

                if (colorCurrentValue != colorIn) {

                    colorFadeValue += Time.unscaledDeltaTime * 8;
                    // Color.Lerp clamps t, so a value above 1 before the clamp below still yields
                    // colorIn.
                    colorCurrentValue = Color.Lerp(colorOut, colorIn, colorFadeValue);
                    if (colorFadeValue >= 1){
                        colorCurrentValue = colorIn;
                        colorFadeValue = 1;
                    }
                    fadeImage.color = colorCurrentValue;

                }

            } else {

                if (colorCurrentValue != colorOut) {

                    colorFadeValue -= Time.unscaledDeltaTime * 8;
                    // Lerp(colorIn, colorOut, 1-v) equals Lerp(colorOut, colorIn, v), so both
                    // directions follow the same path. At v = 0.25 the colour is three quarters of
                    // the way to colorOut.
                    colorCurrentValue = Color.Lerp(colorIn, colorOut, 1-colorFadeValue);
                    if (colorFadeValue <= 0){
                        colorCurrentValue = colorOut;
                        colorFadeValue = 0;
                    }
                    fadeImage.color = colorCurrentValue;

                }

            }
        }

        if (textFade) {

            if (colorFadeIn) {

                if (colorCurrentTextValue != textFadeInColor) {

                    // When colorEnabled is set, the image block has already advanced
                    // colorFadeValue this frame. Advancing it again here would double the speed,
                    // so the text fade only reads it.
                    if (!colorEnabled) {
                        colorFadeValue += Time.unscaledDeltaTime * 8;
                    }

                    colorCurrentTextValue = Color.Lerp(textFadeOutColor, textFadeInColor, colorFadeValue);
                    if (colorFadeValue >= 1){
                        colorCurrentTextValue = textFadeInColor;
                        if (!colorEnabled) {
                            colorFadeValue = 1;
                        }
                    }
                    textObject.color = colorCurrentTextValue;

                }

            } else {

                if (colorCurrentTextValue != textFadeOutColor) {

                    if (!colorEnabled) {
                        colorFadeValue -= Time.unscaledDeltaTime * 8;
                    }

                    colorCurrentTextValue = Color.Lerp(textFadeInColor, textFadeOutColor, 1-colorFadeValue);
                    if (colorFadeValue <= 0){
                        colorCurrentTextValue = textFadeOutColor;
                        if (!colorEnabled) {
                            colorFadeValue = 0;
                        }
                    }
                    textObject.color = colorCurrentTextValue;

                }

            }
        }

    }


}


/// <summary>
/// The serializable subclass lets the two-int event be bound in the inspector, with listeners
/// receiving mainIndex and subIndex.
/// </summary>
[System.Serializable]
public class InputButton : UnityEvent<int, int>{

}
