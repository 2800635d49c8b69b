/*
 * Drives an in-world LCD screen. A scripted dialog is typed onto a TextMeshPro label while the
 * screen material's emission and texture offset change, and a hard enough hit breaks the screen
 * for good. Start launches OnStartDialog, which sets or appends localized text for each line,
 * starts OnWriteActualText, and waits on the shared waitingForCharWrite flag until every character
 * is shown. Two steps also wait for the player to jump while inside the field reported by
 * OnPlayerEnterField. After the last line the dialog sets BSODActive, and Update then scrolls the
 * texture offset; once didBreakScreen is set, all of this stops.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DisplayLCD : MonoBehaviour
{
    /// <summary>
    /// Minimum relative collision speed that breaks the screen; with the default 14, a hit at 10
    /// does nothing.
    /// </summary>
    [SerializeField] private float breakForceReq = 14;

    /// <summary>
    /// Taken from the renderer's second shared material in Awake, so edits land on the shared
    /// material and every renderer using it changes too.
    /// </summary>
    private Material LCDMat;
    public TextMeshPro LCDText;
    private bool BSODActive = false;

    /// <summary>
    /// Texture offset scrolled by Update once BSODActive is set; only y changes, and x stays at
    /// 0.5.
    /// </summary>
    private Vector2 BSODVec = new Vector2(0.5f, 0.0f);
    private float BSODSpeed = 1.0f;
    private bool didBreakScreen = false;

    private IEnumerator talkCourantine;
    private IEnumerator showTextCourantine;

    private bool isPlayerInside = false;

    /// <summary>
    /// Index of the next character to reveal. It is kept across typing runs so appended text
    /// continues after what is already shown, and it is reset to 0 before the whole text is
    /// replaced.
    /// </summary>
    private int currentCharCount;
    private int maxCharCount;
    /// <summary>
    /// True while OnWriteActualText is revealing characters; OnStartDialog polls it with WaitWhile
    /// to know when a line is done.
    /// </summary>
    private bool waitingForCharWrite = false;

    /// <summary>
    /// Records whether the player is inside the field; the dialog's jump steps only advance while
    /// this is true.
    /// </summary>
    public void OnPlayerEnterField(bool value)
    {
        isPlayerInside = value;
    }

    private void Awake()
    {
        // Falls back to a child renderer when this object has none.
        MeshRenderer rend = GetComponent<MeshRenderer>();
        if (rend == null)
            rend = GetComponentInChildren<MeshRenderer>();

        if (rend)
        {
            // Index 1 is taken as the screen material, so the renderer needs at least two
            // materials.
            LCDMat = rend.sharedMaterials[1];
        }
    }

    void Start()
    {
        LCDMat.SetColor("_EmissionColor", new Color(1f, 1f, 1f));
        LCDMat.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.0f));

        // The enumerator is kept so OnBreakScreen can stop this exact run.
        talkCourantine = OnStartDialog();
        StartCoroutine(talkCourantine);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (didBreakScreen)
            return;

        // The relative speed of the two bodies is used as the impact force; taps at or below 0.6
        // return early.
        float force = collision.relativeVelocity.magnitude;
        if (force <= 0.6f)
            return;

        // Speeds between 0.6 and breakForceReq change nothing.
        if (force >= breakForceReq)
        {
            OnBreakScreen();
        }
    }


    public void OnBreakScreen()
    {
        // Makes breaking one-shot, whether it comes from a collision or from an outside call.
        if (didBreakScreen)
            return;

        didBreakScreen = true;

        // Stopping both runs halts the dialog, and any line being typed, before the flicker
        // starts.
        StopCoroutine(talkCourantine);
        StopCoroutine(showTextCourantine);

        StartCoroutine(OnBreakLCD());
    }

    private IEnumerator OnBreakLCD()
    {
        // Flicker sequence: the texture offset shifts by half in y, the text is cleared, and
        // emission toggles between full and 0.4 a few times. It ends black about 0.45 s after the
        // hit.
        yield return new WaitForSeconds(0.1f);

        LCDMat.SetColor("_EmissionColor", new Color(1f, 1f, 1f));
        LCDMat.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.5f));
        LCDText.text = "";

        yield return new WaitForSeconds(0.1f);
        LCDMat.SetColor("_EmissionColor", new Color(0.4f, 0.4f, 0.4f));

        yield return new WaitForSeconds(0.1f);
        LCDMat.SetColor("_EmissionColor", new Color(1f, 1f, 1f));

        yield return new WaitForSeconds(0.04f);
        LCDMat.SetColor("_EmissionColor", new Color(0.4f, 0.4f, 0.4f));

        yield return new WaitForSeconds(0.01f);
        LCDMat.SetColor("_EmissionColor", new Color(1f, 1f, 1f));

        yield return new WaitForSeconds(0.1f);
        LCDMat.SetColor("_EmissionColor", new Color(0f, 0f, 0f));

    }

    void Update()
    {
        // A broken screen stops the scroll, leaving the offset set by OnBreakLCD.
        if (didBreakScreen)
            return;

        if (BSODActive)
        {
            // Scrolls down at BSODSpeed texture units per second; at speed 1 a full cycle takes
            // one second, then y wraps to 0 and a new speed in 0.2 to 1.2 is picked.
            BSODVec.y -= Time.deltaTime * BSODSpeed;
            if (BSODVec.y <= -1)
            {
                BSODVec.y = 0.0f;
                BSODSpeed = Random.Range(0.2f, 1.2f);
            }

            LCDMat.SetTextureOffset("_MainTex", BSODVec);
        }
    }

    private IEnumerator OnStartDialog()
    {
        LCDMat.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.0f));
        // Hides all characters, so text set later appears only as OnWriteActualText reveals it.
        LCDText.maxVisibleCharacters = 0;

        yield return new WaitForSeconds(3.0f);

        LCDMat.SetColor("_EmissionColor", new Color(0f, 0f, 0f));

        LocalizationManager.OnSetValue(LCDText, "SCENE_1", LanguageFontStyle.game_simple);
        // Waits a frame so TextMeshPro can update textInfo for the new text before
        // OnWriteActualText reads its character count.
        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        // Blocks until the typing run clears waitingForCharWrite.
        yield return new WaitWhile(() => { return waitingForCharWrite; });
        yield return new WaitForSeconds(3.0f);

        string targetText = LCDText.text;
        // Appends the next line after a TextMeshPro line break and keeps earlier lines;
        // currentCharCount is not reset, so only the new part is typed.
        targetText += "<br>" + LocalizationManager.OnGetValue("SCENE_2");
        LCDText.SetText(targetText);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });
        yield return new WaitForSeconds(2.0f);

        targetText = LCDText.text;
        targetText += "<br>" + LocalizationManager.OnGetValue("SCENE_3");
        LCDText.SetText(targetText);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        bool didCompleteAction = false;
        // Polls once per frame until the player jumps while inside the field.
        while (!didCompleteAction)
        {
            if (isPlayerInside && GameLogic.Instance.OnGetMainPlayer.isCharJumping)
            {
                didCompleteAction = true;
            }

            yield return null;
        }

        targetText = LCDText.text;
        targetText += "<br>" + LocalizationManager.OnGetValue("SCENE_4");
        LCDText.SetText(targetText);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        yield return new WaitForSeconds(1.0f);

        // The whole text is replaced here, so typing restarts from the first character.
        currentCharCount = 0;
        LocalizationManager.OnSetValue(LCDText, "SCENE_5", LanguageFontStyle.game_simple);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        yield return new WaitForSeconds(5.0f);

        currentCharCount = 0;
        LocalizationManager.OnSetValue(LCDText, "SCENE_6", LanguageFontStyle.game_simple);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        didCompleteAction = false;
        while (!didCompleteAction)
        {
            if (isPlayerInside && GameLogic.Instance.OnGetMainPlayer.isCharJumping)
            {
                didCompleteAction = true;
            }

            yield return null;
        }

        // Same appended line as after the first jump step.
        targetText = LCDText.text;
        targetText += "<br>" + LocalizationManager.OnGetValue("SCENE_4");
        LCDText.SetText(targetText);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        yield return new WaitForSeconds(1.0f);

        currentCharCount = 0;
        LocalizationManager.OnSetValue(LCDText, "SCENE_7", LanguageFontStyle.game_simple);

        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        yield return new WaitForSeconds(3.0f);

        // Shows a blank, fully lit screen for one second between the last two messages.
        currentCharCount = 0;
        LCDText.SetText("");

        LCDMat.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.0f));
        LCDMat.SetColor("_EmissionColor", new Color(1f, 1f, 1f));

        yield return new WaitForSeconds(1.0f);

        LCDMat.SetTextureOffset("_MainTex", new Vector2(0.0f, 0.0f));
        LCDMat.SetColor("_EmissionColor", new Color(0f, 0f, 0f));

        LocalizationManager.OnSetValue(LCDText, "SCENE_8", LanguageFontStyle.game_simple);
        yield return new WaitForEndOfFrame();

        showTextCourantine = OnWriteActualText();
        StartCoroutine(showTextCourantine);
        yield return new WaitWhile(() => { return waitingForCharWrite; });

        yield return new WaitForSeconds(3.0f);

        LCDMat.SetColor("_EmissionColor", new Color(1f, 1f, 1f));
        LCDText.SetText("");

        // Hands off to Update, which scrolls the screen texture from now on.
        BSODActive = true;
    }

    private IEnumerator OnWriteActualText()
    {
        // StartCoroutine runs this up to its first yield, so the flag is already true when the
        // caller's WaitWhile begins.
        waitingForCharWrite = true;

        // Counts every character in the current text, including lines already shown before text
        // was appended.
        maxCharCount = LCDText.textInfo.characterCount;

        while (waitingForCharWrite)
        {
            if (didBreakScreen)
                yield break;

            // Reveals one more character every 0.05 s. For 3 characters starting at 0 it shows 0,
            // 1, 2, 3 and stops, leaving currentCharCount at 4.
            LCDText.maxVisibleCharacters = currentCharCount;

            if (currentCharCount >= maxCharCount)
            {
                waitingForCharWrite = false;
            }

            currentCharCount++;
            yield return new WaitForSeconds(0.05f);
        }
    }
}
