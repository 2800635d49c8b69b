/*
 * Drives a menu with three navigable steps (main buttons, zone select and level select) plus a
 * settings screen, and records the active step in MenuController.Instance.currentMenuStep. Each
 * frame, Update animates the logo colours, a sweeping spotlight, random star-fall particles, a
 * drifting camera and random logo tilts, then turns InputController navigation presses into
 * selection changes or screen transitions. Transitions raise the active screen's canvas sorting
 * order. They then either tween the camera pitch and slide the main and zone button holders by
 * offsetForMoveY, or fade CanvasGroups for the level screen. A level load is passed to
 * MenuController only when GameProgress reports that level available.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class MenuMain : MonoBehaviour
{
    #region Declaration

    [Header("Global")]
    public GameObject cameraMain;
    public RectTransform canvasMain;
    /// <summary>
    /// Height of canvasMain, used as the slide distance for the button holders: the main buttons
    /// sit at +offset when hidden and the zone buttons at -offset. It is set in Start and again
    /// after a resolution change.
    /// </summary>
    public float offsetForMoveY;

    [Header("Main Screen")]
    [Space(10f)]
    public GameObject MainHolder;
    public GameObject MainButtonHolder;
    /// <summary>
    /// Logo that receives small random tilts on three axes; while it is null, the rotation update
    /// does nothing.
    /// </summary>
    [SerializeField] private Transform mainLogoTrans;
    public Canvas canvas;

    public ParticleSystem mainParticleC;
    public Material LogoLineFadeMaterial;
    public Material LogoSticksMaterial;
    public Light SpotLightForLogo;

    /// <summary>
    /// Progress from 0 to 1 of the logo colour fade from startColor to targetColor, advanced at 0.5
    /// per second, so a fade lasts about two seconds.
    /// </summary>
    private float colorChangeProgress;
    private bool changeMainColor;
    private Color32 startColor;
    private Color32 targetColor;
    public Transform CameraHolder;

    // Star fall effect
    public ParticleSystem starFallA;
    public ParticleSystem starFallB;

    public List<SimpleButton> mainButtonList = new List<SimpleButton>();
    /// <summary>
    /// Selected main button: 0 opens zones, 1 opens settings, 2 quits; up and down wrap within 0 to
    /// 2.
    /// </summary>
    private int mainButtonValue;
    /// <summary>
    /// Seconds until the next logo colour change. It stays at 0 while a spotlight sweep runs and is
    /// set to 1 to 2 seconds when the sweep ends.
    /// </summary>
    private float colorChangeColldown = 3f;

    /// <summary>
    /// Palette for the logo lines; actualColorsForLines is drawn from at random without repeats and
    /// refilled from this list when empty, so each colour appears once per cycle.
    /// </summary>
    public List<Color> lineColors = new List<Color>();
    List<Color> actualColorsForLines = new List<Color>();
    bool canFloatMainCamera = true;
    /// <summary>
    /// Seconds until the next star fall: 5 for the first, then 5 to 8 each time.
    /// </summary>
    float timeTillStarFall = 5;

    /// <summary>
    /// Spotlight sweep state: highLightProgress runs 0 to 1 while the light moves along world x
    /// from startPositionX to targetPositionX.
    /// </summary>
    private bool moveHighlightLight;
    private float highLightProgress;
    private float startPositionX;
    private float targetPositionX;

    [Space(6f)]
    [Header("Zone Screen")]
    public GameObject ZoneHolder;
    public GameObject ZoneButtonHolder;
    public ZoneSelectHolder ZoneController;
    /// <summary>
    /// Kept between 0 and the zone count minus 1 by left and right navigation.
    /// </summary>
    private int currentZoneIndex;

    [Space(6f)]
    [Header("Level Screen")]
    public GameObject LevelSelect;
    public ZoneLevelSelect ZoneLevelController;
    private int currentLevelIndex;
    /// <summary>
    /// Upper cap on currentLevelIndex when moving down, so with 1 only level indices 0 and 1 can be
    /// reached by keyboard.
    /// </summary>
    int maxLevelsViewable = 1;

    [Space(6f)]
    [Header("Settings Screen")]
    public GameObject GameSettingsCanvas;

    [Space(6f)]
    [Header("Audio")]
    public AudioSource audioPlayer;
    public AudioClip ui_play_main;
    public AudioClip ui_select_zone;
    public AudioClip ui_back;
    public AudioClip ui_hover;
    public AudioClip ui_logo_switch;
    public AudioClip ui_cancel;
    public AudioClip ui_locked;


    #endregion

    #region Built In Methods

    /// <summary>
    /// Pre-simulates 30 seconds of mainParticleC so the effect is already in full flow on the first
    /// frame, and registers this menu with MenuController, whose Instance must exist before this
    /// runs.
    /// </summary>
    void Awake()
    {
        mainParticleC.Simulate(30f);
        mainParticleC.Play();
        colorChangeColldown = 3f;
        MenuController.Instance._menuMain = this;
    }

    void Start()
    {


        // The zone button holder starts one canvas height below its shown position, out of view.
        offsetForMoveY = canvasMain.sizeDelta.y;
        ZoneButtonHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -offsetForMoveY);
        AudioManager.instance.OnPlayMusic(MusicType.MainMenu, 1f);

        // A showZoneIDLevels value other than -1 asks to open that zone's levels directly. It is
        // reset to -1 so the request is used only once.
        if (Globals.Instance != null && Globals.Instance.showZoneIDLevels != -1) {
            OnInstantLevelShow(Globals.Instance.showZoneIDLevels);
            Globals.Instance.showZoneIDLevels = -1;
        }
    }

    /// <summary>
    /// Holds the running resize coroutine so that repeated resolution changes restart it instead of
    /// stacking.
    /// </summary>
    IEnumerator canvasChange;

    /// <summary>
    /// Waits 0.1 seconds, reads the canvas height again and puts both holders at their hidden
    /// offsets, whatever the current menu step.
    /// </summary>
    IEnumerator onChangeCanvas() {
        yield return new WaitForSeconds(0.1f);
        offsetForMoveY = canvasMain.sizeDelta.y;
        MainButtonHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, offsetForMoveY);
        ZoneButtonHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -offsetForMoveY);
        canvasChange = null;
    }

    public void OnChangeResolution() {

        if (canvasChange != null) {
            StopCoroutine(canvasChange);
        }
        canvasChange = onChangeCanvas();
        StartCoroutine(canvasChange);
    }

    /// <summary>
    /// Highlights the main button whose mainIndex equals index, fades out the others and stores the
    /// index for accept handling.
    /// </summary>
    public void OnSelectMainButton(int index, int subIndex=-1)
    {
        foreach(SimpleButton button in mainButtonList)
        {
            if(button.mainIndex == index)
                button.colorFadeIn = true;
            else
                button.colorFadeIn = false;
        }
        mainButtonValue = index;
    }

    /// <summary>
    /// Same highlighting for zone buttons; the value is stored so that left, right and accept work
    /// from it.
    /// </summary>
    public void OnSelectZone(int value) {
        foreach (ZoneSelectData zData in ZoneController.possibleZones) {
            if (value == zData.zoneButton.mainIndex) {
                zData.zoneButton.colorFadeIn = true;
            } else {
                zData.zoneButton.colorFadeIn = false;
            }
        }
        currentZoneIndex = value;
    }


    /// <summary>
    /// The else-if chain handles one navigation press per frame, in the order cancel, accept,
    /// right, left, up, down. Each branch acts by currentMenuStep, and the GameSettings step has no
    /// branch here.
    /// </summary>
    void OnUpdateMenuInput() {
        if (InputController.isNavigationCancelPressed) {

            if (MenuController.Instance.currentMenuStep == menuStep.ZoneSelect) {
                OnShowMainLogo();
            }
            else if(MenuController.Instance.currentMenuStep == menuStep.LevelSelect) {
                OnExitLevels();
            }

        } else if(InputController.isNavigationAcceptPressed) {

            if (MenuController.Instance.currentMenuStep == menuStep.MainMenu) {

                if (mainButtonValue == 1) {// Settings
                    OnShowSettings();
                }
                else if (mainButtonValue == 0) { // Zones
                    OnShowZones();
                }
                else if (mainButtonValue == 2) {
                    OnExitApp();
                }
            }
            else if(MenuController.Instance.currentMenuStep == menuStep.ZoneSelect) {
                // Passing -1 makes OnShowLevels use currentZoneIndex.
                OnShowLevels(-1);
            }
            else if (MenuController.Instance.currentMenuStep == menuStep.LevelSelect) {
                OnLoadLevel(ZoneLevelController.currentLevelID);
            }

        } else if(InputController.isNavigationRightPressed) {

            if (MenuController.Instance.currentMenuStep == menuStep.ZoneSelect) {
                // Moving right stops at the last zone; OnSelectZone is still called so the
                // highlight stays in sync.
                if (currentZoneIndex < LevelDataManager.instance.OnGetZoneCount() - 1) {
                    currentZoneIndex += 1;
                }
                OnSelectZone(currentZoneIndex);
            }
            else if(MenuController.Instance.currentMenuStep == menuStep.LevelSelect) {
                // In level select, left and right step through task hints, not levels.
                OnSelectLevelTask(false);
            }

           
        } else if(InputController.isNavigationLeftPressed) {
            if (MenuController.Instance.currentMenuStep == menuStep.ZoneSelect) {
                if (currentZoneIndex > 0) {
                    currentZoneIndex -= 1;
                }
                OnSelectZone(currentZoneIndex);
            }
            else if (MenuController.Instance.currentMenuStep == menuStep.LevelSelect) {
                OnSelectLevelTask(true);
            }
            
        } else if( InputController.isNavigationUpPressed) {
            // Up and down act only in level select and the main menu; in zone select they do
            // nothing.
            if(MenuController.Instance.currentMenuStep == menuStep.LevelSelect) {

                if(currentLevelIndex > 0) {
                    currentLevelIndex -= 1;
                }
                OnSelectLevel(currentLevelIndex);
            }
            else if (MenuController.Instance.currentMenuStep == menuStep.MainMenu) {
                // Wraps upward, so up from button 0 selects button 2.
                if (mainButtonValue - 1 < 0) {
                    mainButtonValue = 2;
                } else {
                    mainButtonValue -= 1;
                }
                OnSelectMainButton(mainButtonValue);
            }
        }else if(InputController.isNavigationDownPressed) {

            if (MenuController.Instance.currentMenuStep == menuStep.LevelSelect) {

                // Clamped first to the zone's last level and then to maxLevelsViewable; with five
                // levels, down from index 1 stays at 1.
                if(currentLevelIndex < LevelDataManager.instance.OnGetZoneLevelCount(ZoneLevelController.currentZoneID) -1) {
                    currentLevelIndex += 1;
                }

                if(currentLevelIndex > maxLevelsViewable) {
                    currentLevelIndex = maxLevelsViewable;
                }
                OnSelectLevel(currentLevelIndex);
            }
            else if (MenuController.Instance.currentMenuStep == menuStep.MainMenu) {
                // Wraps downward, so down from button 2 selects button 0.
                if (mainButtonValue + 1 > 2) {
                    mainButtonValue = 0;
                } else {
                    mainButtonValue += 1;
                }
                OnSelectMainButton(mainButtonValue);
            }
        }
    }

    void Update()
    {
        
        OnUpdateMainLogoColors();
        OnUpdateSpaceStarFall();
        OnUpdateMainCameraFloat();
        // Input is read after the visual updates, so a transition started here takes effect from
        // the next frame's animations.
        OnUpdateMenuInput();

        OnUpdateLogoRotation();
    }

    #region Main Logo

    /// <summary>
    /// Each axis runs its own tween. A new tween for an axis starts only after the previous one's
    /// completion callback clears its flag, so each axis has at most one tilt tween at a time.
    /// </summary>
    void OnUpdateLogoRotation() {
        if(mainLogoTrans != null) {
            if (!rotateHorSet) {
                OnSetRotateHor();
            }

            if (!rotateVerSet) {
                OnSetRotateVer();
            }

            if (! rotateSpinSet) {
                OnSetRotateSpin();
            }
        }
    }

    bool rotateHorSet = false;
    bool rotateVerSet = false;
    bool rotateSpinSet = false;

    void OnCompletedRotateSpin() {
        rotateSpinSet = false;
    }

    void OnCompletedRotateHor() {
        rotateHorSet = false;
    }

    void OnCompletedRotateVer() {
        rotateVerSet = false;
    }

    /// <summary>
    /// Picks a target of 1 to 3 degrees and negates it when the current euler z lies between 0 and
    /// 100, so the logo swings to the other side of zero. For example, at z = 2 the next target is
    /// between -1 and -3, and a small negative tilt, which reads back as about 358, gives a
    /// positive target.
    /// </summary>
    void OnSetRotateSpin() {
        rotateSpinSet = true;
        float angle = Random.Range(1f, 3f);
        if(mainLogoTrans.eulerAngles.z > 0f && mainLogoTrans.eulerAngles.z < 100f) {
            angle = -angle;
        }
        float duration = Random.Range(7f, 11f);
        LeanTween.rotateZ(mainLogoTrans.gameObject, angle, duration).setEase(LeanTweenType.easeInOutSine).setOnComplete(OnCompletedRotateSpin);
    }

    /// <summary>
    /// Same swing rule on x, with 1 to 3 degrees over 5 to 9 seconds.
    /// </summary>
    void OnSetRotateHor() {
        rotateHorSet = true;
        float angle = Random.Range(1f, 3f);
        if (mainLogoTrans.eulerAngles.x > 0f && mainLogoTrans.eulerAngles.x < 100f) {
            angle = -angle;
        }
        float duration = Random.Range(5f, 9f);
        LeanTween.rotateX(mainLogoTrans.gameObject, angle, duration).setEase(LeanTweenType.easeInOutSine).setOnComplete(OnCompletedRotateHor);
    }

    /// <summary>
    /// Same swing rule on y, with a wider 2 to 8 degrees over 5 to 9 seconds.
    /// </summary>
    void OnSetRotateVer() {
        rotateVerSet = true;
        float angle = Random.Range(2f, 8f);
        if (mainLogoTrans.eulerAngles.y > 0f && mainLogoTrans.eulerAngles.y < 100f) {
            angle = -angle;
        }
        float duration = Random.Range(5f, 9f);
        LeanTween.rotateY(mainLogoTrans.gameObject, angle, duration).setEase(LeanTweenType.easeInOutSine).setOnComplete(OnCompletedRotateVer);
    }

    #endregion

    /// <summary>
    /// The index is matched against button mainIndex and also used as a position in possibleLevels,
    /// so it must be a valid list index.
    /// </summary>
    public void OnSelectLevel(int index) {
        foreach (ZoneLevelData zLevel in ZoneLevelController.possibleLevels) {
            if (zLevel.button.mainIndex == index) {
                zLevel.button.fadeIn = true;
            } else {
                zLevel.button.fadeIn = false;
            }
        }
        currentLevelIndex = index;
        ZoneLevelController.OnActivateLevel(ZoneLevelController.possibleLevels[currentLevelIndex]);

    }


    /// <summary>
    /// Left steps back one task hint, or hides all hints when already at task 0. Right first opens
    /// all hints if they are hidden, and after that steps forward up to the last task index. With
    /// three tasks, right at task 2 does nothing.
    /// </summary>
    void OnSelectLevelTask(bool directionLeft) {
        int currentTaskID = ZoneLevelController.currentTaskID;
        bool externalClose = false;
        bool externalOpen = false;

        int maxTaskIndex = LevelDataManager.instance.OnGetZoneLevelTaskCount(ZoneLevelController.currentZoneID, ZoneLevelController.currentLevelID) - 1;
        if (directionLeft) {
            if (currentTaskID > 0) {
                currentTaskID--;
            } else {
                externalClose = true;
            }
        }
        else {
            if(!ZoneLevelController.isHelperTasksVisible) {
                externalOpen = true;
            } else {
                if (currentTaskID < maxTaskIndex) {
                    currentTaskID++;
                }
            }
        }

        // A changed task ID shows that single hint; otherwise the open and close flags decide
        // whether to show or hide all hints.
        if(currentTaskID != ZoneLevelController.currentTaskID) {
            ZoneLevelController.OnShowTaskHint(currentTaskID);
        } else {
            if (externalOpen) {
                ZoneLevelController.OnShowAllLevelHints();
            }
            else if (externalClose) {

                ZoneLevelController.OnHideAllLevelHints();
            }
        }

    }

    void OnUpdateSpaceStarFall() {
        timeTillStarFall -= Time.deltaTime;
        if(timeTillStarFall <= 0f) {
            timeTillStarFall = UnityEngine.Random.Range(5f, 8f);

            // The integer Random.Range excludes its maximum, so dice is 0 or 1 with equal chance.
            int dice = UnityEngine.Random.Range(0, 2);

            if(dice == 0) {
                starFallA.Play();
            }
            else {
                starFallB.Play();
            }
        }
    }

    void OnUpdateMainCameraFloat() {
        if (canFloatMainCamera) {
            // Drifts the camera by up to 0.1 units on x and y with sine periods of about 10.5 and
            // 21 seconds, keeping its z.
            CameraHolder.localPosition = new Vector3(Mathf.Sin(Time.time * 0.6f) * 0.1f, Mathf.Sin(Time.time * 0.3f) * 0.1f, CameraHolder.localPosition.z);
        }
    }

    /// <summary>
    /// Runs the logo cycle: when the cooldown expires it picks a colour and starts both a
    /// two-second colour fade and a ten-second spotlight sweep. The sweep's end sets the next
    /// cooldown.
    /// </summary>
    void OnUpdateMainLogoColors() {
        if(colorChangeColldown > 0f) {
            colorChangeColldown -= Time.deltaTime;

            if(colorChangeColldown <= 0f) {
                colorChangeColldown = 0f;

                // Refills the bag once every colour has been used.
                if (actualColorsForLines.Count <= 0) {
                    actualColorsForLines = new List<Color>(lineColors);
                }
                int index = UnityEngine.Random.Range(0, actualColorsForLines.Count);

                // The fade starts from the material's current colour, so it continues smoothly
                // from the last one.
                startColor = LogoSticksMaterial.color;
                targetColor = actualColorsForLines[index];
                actualColorsForLines.RemoveAt(index);
                changeMainColor = true;
                // The spotlight takes the new colour at once while the materials fade towards it.
                SpotLightForLogo.color = targetColor;
                highLightProgress = 0f;
                // The direction comes from the sign of the light's local x, so successive sweeps
                // alternate between -5 to 11 and 11 to -5.
                if (SpotLightForLogo.transform.localPosition.x < 0f) {
                    startPositionX = -5f;
                    targetPositionX = 11f;
                }
                else {
                    startPositionX = 11f;
                    targetPositionX = -5f;
                }
                moveHighlightLight = true;
            }
        }
        if (changeMainColor) {
            colorChangeProgress += Time.deltaTime * 0.5f;
            Mathf.Clamp(colorChangeProgress, 0f, 1f);
            // Color32.Lerp clamps t, so progress slightly past 1 on the last frame lands exactly
            // on targetColor; both materials share the result.
            LogoLineFadeMaterial.color = LogoSticksMaterial.color = Color32.Lerp(startColor, targetColor, colorChangeProgress);
            if (colorChangeProgress >= 1f) {
                colorChangeProgress = 0f;
                changeMainColor = false;
            }
        }

        if (moveHighlightLight) {
            highLightProgress += Time.deltaTime * 0.1f;

            Mathf.Clamp(highLightProgress, 0f, 1f);

            // Mathf.Lerp also clamps t; the light moves at a fixed world height of 12 and z of -2.
            SpotLightForLogo.transform.position = new Vector3(Mathf.Lerp(startPositionX, targetPositionX, highLightProgress), 12f, -2f);

            if (highLightProgress >= 1f) {
                moveHighlightLight = false;
                colorChangeColldown = UnityEngine.Random.Range(1f, 2f);
            }
        }
    }


    #endregion

    #region Logic

    /// <summary>
    /// Uses the zone held by ZoneLevelController; for a locked level nothing happens.
    /// </summary>
    public void OnLoadLevel(int value) {
        if (GameProgress.Instance.isLevelAvailable(ZoneLevelController.currentZoneID, value)) {
            MenuController.Instance.OnLoadLevel(ZoneLevelController.currentZoneID, value);
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// Puts the camera and holders straight into the zone-screen pose without tweens and shows the
    /// zone's levels. It relies on offsetForMoveY, which Start sets before calling this.
    /// </summary>
    public void OnInstantLevelShow(int zoneID) {
        cameraMain.transform.eulerAngles = new Vector3(64f, 0f, 0f);
        MainButtonHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, offsetForMoveY);
        ZoneButtonHolder.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f);
        OnShowLevelsInstant(zoneID);
        currentZoneIndex = zoneID;
        ZoneController.OnUpdateZones(currentZoneIndex);
    }


    /// <summary>
    /// Puts the zone canvas on top, tilts the camera to 64 degrees in 0.5 seconds, and slides the
    /// main buttons up out of view while the zone buttons slide to 0.
    /// </summary>
    public void OnShowZones() {
        
        canvas.sortingOrder = 0;
        ZoneController.canvas.sortingOrder = 1;
        ZoneLevelController.canvas.sortingOrder = 0;
        
        MenuController.Instance.currentMenuStep = menuStep.ZoneSelect;

        ZoneController.OnUpdateZones(currentZoneIndex);

        LeanTween.rotate(cameraMain, new Vector3(64f, 0f, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate () {
        });
        LeanTween.move(MainButtonHolder.GetComponent<RectTransform>(), new Vector3(0f, offsetForMoveY, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine);
        LeanTween.move(ZoneButtonHolder.GetComponent<RectTransform>(), new Vector3(0f, 0f, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine);

        audioPlayer.PlayOneShot(ui_play_main, 0.35f);
    }


    /// <summary>
    /// Reverses OnShowZones: the camera goes back to 20 degrees, the main buttons return to 0 and
    /// the zone buttons move one canvas height down. It also tells InputController that settings
    /// are closed, since this is also the way back from settings.
    /// </summary>
    public void OnShowMainLogo() {
        InputController.OnSettingsClose();
        canvas.sortingOrder = 1;
        ZoneController.canvas.sortingOrder = 0;
        ZoneLevelController.canvas.sortingOrder = 0;

        MenuController.Instance.currentMenuStep = menuStep.MainMenu;

        LeanTween.rotate(cameraMain, new Vector3(20f, 0f, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate () {
        });
        LeanTween.move(MainButtonHolder.GetComponent<RectTransform>(), new Vector3(0f, 0f, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine);
        LeanTween.move(ZoneButtonHolder.GetComponent<RectTransform>(), new Vector3(0f, -offsetForMoveY, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine);

        audioPlayer.PlayOneShot(ui_back, 0.8f);
    }

    /// <summary>
    /// Same outcome as OnShowLevels, but with no lock check and no sound: the zone holder is hidden
    /// at once and the levels fade in over 0.2 seconds.
    /// </summary>
    void OnShowLevelsInstant(int zoneID) {
        canvas.sortingOrder = 0;
        ZoneController.canvas.sortingOrder = 0;
        ZoneLevelController.canvas.sortingOrder = 1;

        ZoneLevelController.OnParseZone(zoneID);

        ZoneHolder.GetComponent<CanvasGroup>().alpha = 0f;
        LevelSelect.GetComponent<CanvasGroup>().alpha = 0f;

        LeanTween.alphaCanvas(LevelSelect.GetComponent<CanvasGroup>(), 1f, 0.2f);
        MenuController.Instance.currentMenuStep = menuStep.LevelSelect;

    }

    public void OnShowLevels(int zoneID) {
        // Ignored while the level screen is still fading, so repeated accepts cannot restart the
        // transition.
        if (LeanTween.isTweening(LevelSelect)) { return; }
        if (zoneID == -1) {
            zoneID = currentZoneIndex;
        }
        else {
            OnSelectZone(zoneID);
        }

        // For a locked zone only the locked sound plays, and the menu stays on zone select.
        if (GameProgress.Instance.isZoneAvailable(zoneID)) {
            
            canvas.sortingOrder = 0;
            ZoneController.canvas.sortingOrder = 0;
            ZoneLevelController.canvas.sortingOrder = 1;

            ZoneLevelController.OnParseZone(zoneID);

            LeanTween.alphaCanvas(ZoneHolder.GetComponent<CanvasGroup>(), 0f, 0.2f).setOnComplete(delegate () {
            });
            LevelSelect.GetComponent<CanvasGroup>().alpha = 0f;
            LeanTween.alphaCanvas(LevelSelect.GetComponent<CanvasGroup>(), 1f, 0.2f);

            audioPlayer.PlayOneShot(ui_select_zone, 0.8f);

            MenuController.Instance.currentMenuStep = menuStep.LevelSelect;
        }
        else {
            audioPlayer.PlayOneShot(ui_locked, 0.8f);
        }
    }

    public void OnExitLevels() {
        // Ignored while the zone holder is still fading in.
        if (LeanTween.isTweening(ZoneHolder)) { return; }
        canvas.sortingOrder = 0;
        ZoneController.canvas.sortingOrder = 1;
        ZoneLevelController.canvas.sortingOrder = 0;
        MenuController.Instance.currentMenuStep = menuStep.ZoneSelect;

        LeanTween.alphaCanvas(LevelSelect.GetComponent<CanvasGroup>(), 0f, 0.2f).setOnComplete(delegate () {
        });
        ZoneLevelController.OnExitLevelSelect();
        ZoneHolder.GetComponent<CanvasGroup>().alpha = 0f;
        LeanTween.alphaCanvas(ZoneHolder.GetComponent<CanvasGroup>(), 1f, 0.2f);

        audioPlayer.PlayOneShot(ui_back, 0.8f);
    }

    /// <summary>
    /// The main canvas stays on top and the zone holder is not moved, so it stays hidden. The
    /// settings canvas is activated and prepared by GameSettings before the main buttons slide
    /// away.
    /// </summary>
    public void OnShowSettings() {
        canvas.sortingOrder = 1;
        ZoneController.canvas.sortingOrder = 0;
        ZoneLevelController.canvas.sortingOrder = 0;

        AlphaCanvas.OnManageWishlistButton(false);

        MenuController.Instance.currentMenuStep = menuStep.GameSettings;

        LeanTween.rotate(cameraMain, new Vector3(64f, 0f, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(delegate () {
        });
        GameSettingsCanvas.SetActive(true);
        GameSettings.Instance.OnSetForShow();
        LeanTween.move(MainButtonHolder.GetComponent<RectTransform>(), new Vector3(0f, offsetForMoveY, 0f), 0.5f).setEase(LeanTweenType.easeInOutSine);

        audioPlayer.PlayOneShot(ui_play_main, 0.35f);
    }

    public void OnClearAllData() {
        // Deletes every PlayerPrefs key, not only progress, and then resets GameProgress.
        PlayerPrefs.DeleteAll();
        GameProgress.Instance.OnResetProgress();
    }

    public void OnExitApp() {
        Application.Quit();
    }
    public void OnRebuildAll() {
        // Forces all canvases to update their layout immediately.
        Canvas.ForceUpdateCanvases();
    }

    #endregion


    /// <summary>
    /// Serializable data for a menu button: its active image, its icon and its fade state.
    /// </summary>
    [System.Serializable]
    public class MainButton
    {
        public Image activeImg;
        public Transform icon;

        [Space(3f)]
        public float fadeValue;
        public bool fadeIn;
    }

}
