/*
 * Runs the in-game overlays from one persistent MenuController: the pause popup with its sound and
 * control-settings panels, the level-failed and level-completed screens, an in-level keypad, and
 * the loading screen used for scene changes. Update reads navigation input each frame and routes
 * it by currentMenuStep, whose setter also shows or hides the wishlist arrow and button. Level,
 * reload and main-menu requests go through OnShowLoading, which fades the loading screen in and
 * then starts WaitForFade; OnSceneLoaded, registered in Start, clears the loading flag and fades
 * the screen out. The popups share PopupBackground, and each show method that tweens a screen in
 * has a hide method that tweens it out and deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine;
using Rewired;
using UnityEngine.UI;

public class MenuController : MonoBehaviour
{
    /// <summary>
    /// Scene that WaitForFade loads; OnLoadLevel, OnReLoadLevel and OnLoadMainMenu set it just
    /// before calling OnShowLoading.
    /// </summary>
    private string sceneName = "";
    /// <summary>
    /// Target alpha that PopupBackground fades up to whenever a popup opens.
    /// </summary>
    private float globalBackgroundAlpha = 0.98f;

    [HideInInspector]
    public bool canInteractWithMenu = true;


    /// <summary>
    /// Shared dimming backdrop behind the pause, failed, completed and keypad popups; each show
    /// resets its color to transparent black before fading it in, so it never starts from a stale
    /// alpha.
    /// </summary>
    public GameObject PopupBackground;

    public GameObject PausePopup;
    [Space(5)]
    [Header("Pause Menu")]
    public List<SimpleButton> pauseButtons = new List<SimpleButton>();
    
    public GameObject LevelCompleted;
    [Space(5)]
    [Header("Game Over Menu")]
    public List<SimpleButton> gameOverButtons = new List<SimpleButton>();

    public GameObject LevelFailed;
    [Space(5)]
    [Header("Level Completed Menu")]
    public List<SimpleButton> gameCompletedButtons = new List<SimpleButton>();

    public GameObject LevelKeypad;

    public GameObject LoadingScreen;
    public Transform LoadingIcon;

    /// <summary>
    /// Handle of the running async load, kept so the coroutine's wait condition can poll its
    /// progress.
    /// </summary>
    private AsyncOperation sceneLoad;
    /// <summary>
    /// Set by every load request and cleared only in OnSceneLoaded, so any load call made while a
    /// scene is loading returns without doing anything.
    /// </summary>
    private bool sceneLoadingInProgress = false;


    [Space(5)]
    [Header("Level Completed")]
    [SerializeField]
    private RectTransform completedTopHeader;
    [SerializeField]
    private RectTransform completedMidHolder;
    [SerializeField]
    private RectTransform completedBottomHolder;

    [Space(5)]
    [SerializeField]
    private TextMeshProUGUI completedTotalTimeText;
    [SerializeField]
    private TextMeshProUGUI completedSideTaskText;
    [SerializeField]
    private TextMeshProUGUI completedOverallText;
    [SerializeField]
    private TextMeshProUGUI completedSpecialText;

    [Space(5)]
    [SerializeField]
    private LevelCompletedAnim completedAnim;

    private menuStep _currentMenuStep;
    
    [HideInInspector]
    public menuStep currentMenuStep
    {
        get
        {
            return _currentMenuStep;
        }
        set
        {
            // Wishlist visibility follows the step: both hidden during play, settings and keypad;
            // both shown on main menu, zone select, pause and game over; only the button on level
            // select. GameCompleted shows the button and leaves the arrow as it was.
            switch (value)
            {
                case menuStep.GamePlay:
                case menuStep.GameSettings:
                case menuStep.GameKeypad:
                    AlphaCanvas.OnManageWishlistArrow(false);
                    AlphaCanvas.OnManageWishlistButton(false);
                    break;
                case menuStep.MainMenu:
                case menuStep.ZoneSelect:
                case menuStep.GamePause:
                case menuStep.GameOver:
                    AlphaCanvas.OnManageWishlistArrow(true);
                    AlphaCanvas.OnManageWishlistButton(true);
                    break;
                case menuStep.LevelSelect:
                    AlphaCanvas.OnManageWishlistArrow(false);
                    AlphaCanvas.OnManageWishlistButton(true);
                    break;
                case menuStep.GameCompleted:
                    AlphaCanvas.OnManageWishlistButton(true);
                    break;
                default:
                    break;
            }
            // The backing field is written after the wishlist calls, so those calls still see the
            // previous step through the getter.
            _currentMenuStep = value;
        }
    }

    public static MenuController Instance { get; private set; }

    /// <summary>
    /// Keeps one instance alive across scene loads; a second copy arriving with a new scene
    /// destroys its whole GameObject and leaves Instance pointing at the first.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Every completed scene load, from any caller, ends the loading screen through
        // OnSceneLoaded.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>
    /// Highlights the button whose mainIndex matches and makes the side panels follow the
    /// highlight: index 0 opens sound, 1 opens controls, and any other index closes both.
    /// </summary>
    public void OnSelectPauseButton(int index)
    {
        for (int i = 0; i < pauseButtons.Count; i++)
        {
            pauseButtons[i].colorFadeIn = (pauseButtons[i].mainIndex == index) ? true : false;
        }

        if (index == 0)
        {
            OnShowSound();
        }
        else if (index == 1)
        {
            OnShowControls();
        }
        else
        {
            OnHidePanels();
        }
    }

    /// <summary>
    /// Index 0 and 1 open the sound and controls panels, 2 resumes, 3 restarts, and anything else
    /// returns to the main menu.
    /// </summary>
    public void OnActivatePauseButton(int index)
    {
        if (index == 0)
        {
            OnShowSound();
        }
        else if (index == 1)
        {
            OnShowControls();
        }
        else if (index == 2)
        {
            PauseResumeGame();
        }
        else if (index == 3)
        {
            PauseRestartGame();
        }
        else
        {
            OnReturnToMain();
        }
    }

    /// <summary>
    /// Only the matching button fades in; all others fade out.
    /// </summary>
    public void OnSelectGameOverButton(int index)
    {
        for (int i = 0; i < gameOverButtons.Count; i++)
        {
            gameOverButtons[i].fadeIn = (gameOverButtons[i].mainIndex == index) ? true : false;
        }
    }

    /// <summary>
    /// Index 0 restarts the level; any other index leaves to the main menu.
    /// </summary>
    public void OnActivateGameOverButton(int index)
    {
        if (index == 0)
        {
            OnRestartLevel();
        }
        else
        {
            OnExitLevelFailed();
        }
    }

    public void OnSelectGameCompletedButton(int index)
    {
        for (int i = 0; i < gameCompletedButtons.Count; i++)
        {
            gameCompletedButtons[i].fadeIn = (gameCompletedButtons[i].mainIndex == index) ? true : false;
        }
    }

    /// <summary>
    /// Only index 0 has an action; other indices do nothing.
    /// </summary>
    public void OnActivateGameCompletedButton(int index)
    {
        if (index == 0)
        {
            OnExitLevelCompleted();
        }
    }

    /// <summary>
    /// Keypad cursor as a grid: row 0 to 3 and column 0 to 2, both wrapping in Update.
    /// </summary>
    [HideInInspector]
    public int gameKeypadButtonIndex = 0;
    [HideInInspector]
    public int gameKeypadButtonSubIndex = 0;

    /// <summary>
    /// Per-frame input router keyed on currentMenuStep; each branch handles at most one navigation
    /// direction per frame because the checks are chained with else-if.
    /// </summary>
    void Update()
    {
        // While loading, only the spinner turns and all menu input is ignored.
        if (isLoadingActive)
        {
            OnUpdateLoading();
            return;
        }

        if (currentMenuStep == menuStep.GamePlay)
        {
            if (InputController.isButtonDown(KeyFunction.StopBack))
            {
                PauseResumeGame();
            }
        }

        else if (currentMenuStep == menuStep.GamePause)
        {
            // While a key is being rebound, all pause input is held back so the captured press is
            // not also read as navigation.
            if (AssignControlsActive)
            {
                return;
            }

            if (InputController.isButtonDown(KeyFunction.StopBack))
            {
                PauseResumeGame();
            }

            // Sound rows 0 to 2; column 1 is the decrease cell and 2 the increase cell. Left from
            // 1 leaves the panel back to the pause buttons, left from 2 moves to 1, and right from
            // 2 stays at 2.
            if (soundSettingsActive)
            {
                if (InputController.isNavigationAcceptPressed)
                {
                    OnChangeSoundValue(SoundIndex, SoundSubIndex);
                }
                else if (InputController.isNavigationLeftPressed)
                {
                    if (SoundSubIndex == 1)
                    {
                        SoundSubIndex = 0;

                        soundSettingsActive = false;
                    }
                    else
                    {
                        SoundSubIndex = 1;
                    }

                    OnSelectSound(SoundIndex, SoundSubIndex);
                }
                else if (InputController.isNavigationRightPressed)
                {
                    // Right only moves 1 to 2; at 2 the selection is just repainted.
                    if (SoundSubIndex == 1)
                    {
                        SoundSubIndex = 2;
                    }

                    OnSelectSound(SoundIndex, SoundSubIndex);
                }
                else if (InputController.isNavigationUpPressed)
                {
                    // Up and down wrap across the three sound rows, e.g. up from row 0 goes to row
                    // 2.
                    if (SoundIndex > 0)
                    {
                        SoundIndex--;
                    }
                    else
                    {
                        SoundIndex = 2;
                    }

                    OnSelectSound(SoundIndex, SoundSubIndex);
                }
                else if (InputController.isNavigationDownPressed)
                {
                    if (SoundIndex < 2)
                    {
                        SoundIndex++;
                    }
                    else
                    {
                        SoundIndex = 0;
                    }

                    OnSelectSound(SoundIndex, SoundSubIndex);
                }
            }

            else if (controllerSettingsActive)
            {
                // Row 0 has three columns and other rows two; left from column 1 returns focus to
                // the pause buttons while still moving to column 0.
                if (InputController.isNavigationAcceptPressed)
                {
                    OnChangeControlValue(ControlIndex, ControlSubIndex);
                }
                else if (InputController.isNavigationLeftPressed)
                {
                    if (ControlSubIndex > 0)
                    {
                        if (ControlSubIndex == 1)
                        {
                            //switch off input for button selection
                            controllerSettingsActive = false;
                        }

                        ControlSubIndex--;
                    }

                    OnSelectControl(ControlIndex, ControlSubIndex);
                }
                else if (InputController.isNavigationRightPressed)
                {
                    if (ControlIndex == 0)
                    {
                        if (ControlSubIndex < 2)
                        {
                            ControlSubIndex++;
                        }
                    }
                    else
                    {
                        if (ControlSubIndex < 1)
                        {
                            ControlSubIndex++;
                        }
                    }

                    OnSelectControl(ControlIndex, ControlSubIndex);
                }
                else if (InputController.isNavigationUpPressed)
                {
                    // Up from row 0 wraps to row 8; down wraps to 0 once ControlIndex reaches
                    // controlParts.Count - 2, so the last rows reached depend on the list length.
                    if (ControlIndex > 0)
                    {
                        ControlIndex--;
                    }
                    else
                    {
                        ControlIndex = 8;
                    }

                    OnSelectControl(ControlIndex, ControlSubIndex);
                }
                else if (InputController.isNavigationDownPressed)
                {
                    if (ControlIndex < controlParts.Count - 2)
                    {
                        ControlIndex++;
                    }
                    else
                    {
                        ControlIndex = 0;
                    }

                    OnSelectControl(ControlIndex, ControlSubIndex);
                }
            }

            else
            {
                // With no panel focused, up and down wrap over the pause buttons and right moves
                // focus into the sound or controls panel for buttons 0 and 1.
                if (InputController.isNavigationAcceptPressed)
                {
                    OnActivatePauseButton(pauseButtonIndex);
                }
                else if (InputController.isNavigationUpPressed)
                {
                    if (pauseButtonIndex > 0)
                    {
                        pauseButtonIndex--;
                    }
                    else
                    {
                        pauseButtonIndex = pauseButtons.Count - 1;
                    }

                    OnSelectPauseButton(pauseButtonIndex);
                }
                else if (InputController.isNavigationDownPressed)
                {
                    if (pauseButtonIndex < pauseButtons.Count - 1)
                    {
                        pauseButtonIndex++;
                    }
                    else
                    {
                        pauseButtonIndex = 0;
                    }

                    OnSelectPauseButton(pauseButtonIndex);
                }
                else if (InputController.isNavigationRightPressed)
                {
                    // Focus enters on row 0, column 1, which OnSelectSound then paints as
                    // selected.
                    if (pauseButtonIndex == 0)
                    {
                        soundSettingsActive = true;
                        SoundIndex = 0;
                        SoundSubIndex = 1;

                        OnSelectSound(SoundIndex, SoundSubIndex);
                    }
                    else if (pauseButtonIndex == 1)
                    {
                        controllerSettingsActive = true;
                        ControlIndex = 0;
                        ControlSubIndex = 1;

                        OnSelectControl(ControlIndex, ControlSubIndex);
                    }
                }
            }
        }

        else if (currentMenuStep == menuStep.GameOver)
        {
            // Two game-over buttons, 0 and 1, with wrap-around in both directions.
            if (InputController.isNavigationAcceptPressed)
            {
                OnActivateGameOverButton(gameOverButtonIndex);
            }
            else if (InputController.isNavigationUpPressed)
            {
                if(gameOverButtonIndex > 0)
                {
                    gameOverButtonIndex--;
                }
                else
                {
                    gameOverButtonIndex = 1;
                }

                OnSelectGameOverButton(gameOverButtonIndex);
            }
            else if (InputController.isNavigationDownPressed)
            {
                if (gameOverButtonIndex < 1)
                {
                    gameOverButtonIndex++;
                }
                else
                {
                    gameOverButtonIndex = 0;
                }

                OnSelectGameOverButton(gameOverButtonIndex);
            }
        }

        else if (currentMenuStep == menuStep.GameCompleted)
        {
            // The completed screen only reacts to accept.
            if (InputController.isNavigationAcceptPressed)
            {
                OnActivateGameCompletedButton(gameCompletedButtonIndex);
            }
        }

        else if (currentMenuStep == menuStep.GameKeypad)
        {
            // Cancel closes the keypad before any accept or move is considered.
            if (InputController.isNavigationCancelPressed)
            {
                OnHideKeypad();
            }

            else if (InputController.isNavigationAcceptPressed)
            {
                OnActivateKeypadFromKey(gameKeypadButtonIndex, gameKeypadButtonSubIndex);
            }

            else if (InputController.isNavigationUpPressed)
            {
                // Vertical movement wraps over rows 0 to 3.
                if (gameKeypadButtonIndex > 0)
                {
                    gameKeypadButtonIndex--;
                }
                else
                {
                    gameKeypadButtonIndex = 3;
                }

                OnSelectKeypadButton(gameKeypadButtonIndex, gameKeypadButtonSubIndex);
            }
            else if (InputController.isNavigationDownPressed)
            {
                if (gameKeypadButtonIndex < 3)
                {
                    gameKeypadButtonIndex++;
                }
                else
                {
                    gameKeypadButtonIndex = 0;
                }

                OnSelectKeypadButton(gameKeypadButtonIndex, gameKeypadButtonSubIndex);
            }
            else if (InputController.isNavigationLeftPressed)
            {
                // Horizontal movement wraps over columns 0 to 2, e.g. left from column 0 goes to
                // column 2.
                if (gameKeypadButtonSubIndex > 0)
                {
                    gameKeypadButtonSubIndex--;
                }
                else
                {
                    gameKeypadButtonSubIndex = 2;
                }

                OnSelectKeypadButton(gameKeypadButtonIndex, gameKeypadButtonSubIndex);
            }
            else if (InputController.isNavigationRightPressed)
            {
                if (gameKeypadButtonSubIndex < 2)
                {
                    gameKeypadButtonSubIndex++;
                }
                else
                {
                    gameKeypadButtonSubIndex = 0;
                }

                OnSelectKeypadButton(gameKeypadButtonIndex, gameKeypadButtonSubIndex);
            }
        }
    }

    /// <summary>
    /// Set by OnLoadLevel and read by the sky lookup, the completion statistics and OnRestartLevel.
    /// </summary>
    [HideInInspector]
    public int currentLevelIndex;
    [HideInInspector]
    public int currentZoneIndex;

    [Space(5)]
    [Header("Sky Settings")]
    [SerializeField]
    private List<SkySettings> listOfSkySettings = new List<SkySettings>();

    /// <summary>
    /// The sky of the current zone and level, or null when none is set.
    /// </summary>
    public SkySettings OnGetCurrentSkySettings()
    {
        return listOfSkySettings.Find(sky => sky.zoneID == currentZoneIndex && sky.levelID == currentLevelIndex);
    }

    /// <summary>
    /// Stores the requested zone and level, builds the scene name and starts the loading screen;
    /// ignored while another load is running.
    /// </summary>
    public void OnLoadLevel(int zoneID, int levelID)
    {
        if (sceneLoadingInProgress) return;

        sceneLoadingInProgress = true;

        currentLevelIndex = levelID;
        currentZoneIndex = zoneID;

        // Zone 2, level 3 gives the scene name "level_Z2L3".
        sceneName = "level_Z" + zoneID + "L" + levelID;

        OnShowLoading();
        currentMenuStep = menuStep.GamePlay;
        AudioManager.instance.OnStopMusic();
    }

    /// <summary>
    /// Reloads the active scene by name with the same loading sequence, keeping the stored zone and
    /// level indices.
    /// </summary>
    public void OnReLoadLevel()
    {
        if (sceneLoadingInProgress) return;

        sceneLoadingInProgress = true;

        sceneName = SceneManager.GetActiveScene().name;
        OnShowLoading();
        currentMenuStep = menuStep.GamePlay;
        AudioManager.instance.OnStopMusic();
    }

    /// <summary>
    /// The step is set before the flag here, so it is not changed when a load is already in
    /// progress because the guard returns first.
    /// </summary>
    public void OnLoadMainMenu()
    {
        if (sceneLoadingInProgress) return;
        currentMenuStep = menuStep.MainMenu;

        sceneLoadingInProgress = true;

        sceneName = "mainMenu";
        // Resets the level list shown on the main menu to zone 0.
        Globals.Instance.showZoneIDLevels = 0;
        OnShowLoading();
    }

    /// <summary>
    /// Loads the scene asynchronously with activation held back; Unity stops progress at 0.9 while
    /// activation is disallowed, so the wait ends there and activation is then released.
    /// </summary>
    IEnumerator WaitForFade()
    {
        sceneLoad = SceneManager.LoadSceneAsync(sceneName);
        sceneLoad.allowSceneActivation = false;
        yield return new WaitWhile(() => sceneLoad.progress < 0.9f);
        sceneLoad.allowSceneActivation = true;
    }

    /// <summary>
    /// Called for each scene load; clears the loading guard so new load requests are accepted again
    /// and fades the loading screen out.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("OnSceneLoaded: " + scene.name);
            Debug.Log(mode);
        }

        sceneLoadingInProgress = false;

        OnHideLoading();
    }

    public void OnReturnToMain()
    {
        OnHidePauseMenu();
        OnLoadMainMenu();
    }

    /// <summary>
    /// Move-input state saved when pausing so closing the pause menu restores it rather than
    /// forcing it on.
    /// </summary>
    bool prevStateOfMoveInput = false;

    /// <summary>
    /// Restores input, closes both panels and tweens the popup and backdrop out, deactivating them
    /// when the scale tween ends.
    /// </summary>
    private void OnHidePauseMenu()
    {
        GameLogic.IsMoveInputEnabled = prevStateOfMoveInput;

        InputController.OnSettingsClose();

        OnHidePanels();

        LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), 0, 0.25f);

        LeanTween.scale(PausePopup, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            PausePopup.SetActive(false);
            PopupBackground.SetActive(false);
        });

        // Time scale is restored in the same call, so the close tweens, which do not ignore time
        // scale, run normally.
        Time.timeScale = 1;
    }

    #region Sound Panel

    #region Sound

    /// <summary>
    /// Sound rows, each with mainIndex as the volume type and subIndex as the column.
    /// </summary>
    public List<GameSettings.SoundZones> soundParts = new List<GameSettings.SoundZones>();

    /// <summary>
    /// Writes each volume as a percentage into its row's text, or "NULL" when no SettingsController
    /// exists.
    /// </summary>
    private void OnParseSound()
    {
        foreach (GameSettings.SoundZones control in soundParts)
        {
            control.textField.text = (SettingsController.Instance != null) ? SettingsController.Instance.OnGetSoundVolume((SoundVolumeType)control.mainIndex) + "%" : "NULL";
        }
    }

    /// <summary>
    /// Column 1 lowers the volume by one step and any other column raises it; the returned value is
    /// shown, or 0% without a SettingsController. Only the first row with a matching mainIndex is
    /// updated.
    /// </summary>
    public void OnChangeSoundValue(int index, int subIndex)
    {
        foreach (GameSettings.SoundZones control in soundParts)
        {
            if (control.mainIndex == index)
            {
                float volume = (SettingsController.Instance != null) ? SettingsController.Instance.OnChangeSoundVolume((SoundVolumeType)index, (subIndex == 1) ? -1 : 1) : 0f;
                control.textField.text = volume + "%";

                return;
            }
        }
    }

    /// <summary>
    /// Paints the single matching entry with the selected color and all others with the sound
    /// disabled color, then stores the new position so Update continues from it.
    /// </summary>
    public void OnSelectSound(int index, int subIndex)
    {
        foreach (GameSettings.SoundZones control in soundParts)
        {
            if (control.mainIndex == index && control.subIndex == subIndex)
            {
                control.selectImage.color = selectedButton;
            }
            else
            {
                control.selectImage.color = sound_disabledButton;
            }
        }

        SoundIndex = index;
        SoundSubIndex = subIndex;
    }
    #endregion

    /// <summary>
    /// Cursor positions for the pause, game-over and completed button lists.
    /// </summary>
    private int pauseButtonIndex = 0;
    private int gameOverButtonIndex = 0;
    private int gameCompletedButtonIndex = 0;

    [Space(5)]
    [Header("Sound")]
    public GameObject panelSound;

    /// <summary>
    /// True while navigation is inside the sound panel rather than the pause button list.
    /// </summary>
    private bool soundSettingsActive = false;
    private int SoundIndex = 0;
    private int SoundSubIndex = 0;


    /// <summary>
    /// Closes both panels first, which also resets their cursors, then shows only the sound panel.
    /// </summary>
    public void OnShowSound()
    {
        OnHidePanels();


        panelSound.SetActive(true);
    }
    #endregion

    #region Control Panel
    
    public GameObject panelControls;

    /// <summary>
    /// True while navigation is inside the controls panel.
    /// </summary>
    bool controllerSettingsActive = false;

    public TextMeshProUGUI headerControllerType;

    private int ControlIndex = 0;
    private int ControlSubIndex = 0;
   
    [Space(6)]
    [Header("Controls")]
    public List<GameSettings.ControlZones> controlParts = new List<GameSettings.ControlZones>();
       
    /// <summary>
    /// Closes both panels first, then shows only the controls panel.
    /// </summary>
    public void OnShowControls()
    {
        OnHidePanels();
        panelControls.SetActive(true);
    }

    /// <summary>
    /// Rows other than 0 have no column 2, so a column of 2 is clamped to 1 before painting, e.g.
    /// (4, 2) becomes (4, 1).
    /// </summary>
    public void OnSelectControl(int mainIndex, int subIndex)
    {
        if (mainIndex != 0 && subIndex > 1) subIndex = 1;
        foreach (GameSettings.ControlZones control in controlParts)
        {
            if (control.mainIndex == mainIndex && control.subIndex == subIndex)
            {
                control.selectImage.color = selectedButton;
            }
            else 
            {
                // Unselected entries without a key function use the override color on their
                // SettingButton when set, otherwise the sound disabled color; entries with a
                // function use the plain disabled color.
                if (control.func == KeyFunction.Null)
                {
                    if(control.selectImage.GetComponent<SettingButton>().overrideDisabledValue)
                    {
                        control.selectImage.color = control.selectImage.GetComponent<SettingButton>().overrideDisabled;
                    }
                    else
                    {
                        control.selectImage.color = sound_disabledButton;
                    }
                }
                else
                {
                    control.selectImage.color = disabledButton;
                }
            }
        }

        ControlIndex = mainIndex;
        ControlSubIndex = subIndex;
    }

    /// <summary>
    /// Rebind progress: which step of the current entry is being captured, and which controlParts
    /// entry is being rebound.
    /// </summary>
    private int currentInputProcessIndex = 0;
    private int currentInputProcessButtonIndex = 0;

    /// <summary>
    /// Ends a rebind sequence: releases pause input, hides the prompt and refreshes the control
    /// labels.
    /// </summary>
    private void OnInputChangeCompleted()
    {
        AssignControlsActive = false;
        assignPanel.SetActive(false);
        OnParseControls();
    }

    /// <summary>
    /// One step of a rebind sequence; it passes itself to InputController.OnChangeInput as the
    /// callback, so each captured input calls it again and advances the step until the entry is
    /// done.
    /// </summary>
    void OnInputProces()
    {
        bool ended = false;
        AxisRange axisRange = AxisRange.Full;
        string prompt = "";

        if (controlParts[currentInputProcessButtonIndex].func == KeyFunction.MoveHorizontal || controlParts[currentInputProcessButtonIndex].func == KeyFunction.MoveVertical)
        {
            // Movement axes take two captures and other functions one; the call after the last
            // capture ends the sequence.
            ended = currentInputProcessIndex >= 2;
            if (controlParts[currentInputProcessButtonIndex].func == KeyFunction.MoveHorizontal)
            {
                // Horizontal asks for left then right (negative then positive); vertical asks for
                // up then down (positive then negative).
                axisRange = currentInputProcessIndex == 0 ? AxisRange.Negative : AxisRange.Positive;
            }
            else
            {
                axisRange = currentInputProcessIndex == 0 ? AxisRange.Positive : AxisRange.Negative;
            }

            if (controlParts[currentInputProcessButtonIndex].func == KeyFunction.MoveHorizontal)
            {
                prompt = currentInputProcessIndex == 0 ? LocalizationManager.OnGetValue("LEFT") : LocalizationManager.OnGetValue("RIGHT");
            }
            else
            {
                prompt = currentInputProcessIndex == 0 ? LocalizationManager.OnGetValue("UP") : LocalizationManager.OnGetValue("DOWN");
            }
        }
        else
        {
            ended = currentInputProcessIndex >= 1;
            prompt = LocalizationManager.OnGetValue(controlParts[currentInputProcessButtonIndex].func.ToString().ToUpper());
        }

        if (ended)
        {
            OnInputChangeCompleted();
        }
        else
        {
            assignButtonName.SetText(prompt);


            // Existing map id for this step, or -1 when the entry has fewer ids than steps.
            int index = -1;
            if(currentInputProcessIndex < controlParts[currentInputProcessButtonIndex].mapID.Count)
            {
                index = controlParts[currentInputProcessButtonIndex].mapID[currentInputProcessIndex];
            }

            InputController.OnChangeInput((int)controlParts[currentInputProcessButtonIndex].func, index, axisRange, OnInputProces);
            currentInputProcessIndex += 1;
        }
    }

    /// <summary>
    /// Row 0 switches controller map, true for column 2; row 9 resets all bindings; any other row
    /// starts rebinding controlParts entry mainIndex + 1 from its first step.
    /// </summary>
    public void OnChangeControlValue(int mainIndex, int subIndex)
    {
        if (mainIndex == 0)
        {
            InputController.OnChangeMapController(subIndex > 1);
            OnParseControls();
        }
        else if (mainIndex == 9)
        {
            OnResetControl();
        }
        else
        {
            AssignControlsActive = true;
            assignPanel.SetActive(true);
            currentInputProcessButtonIndex = mainIndex + 1;
            currentInputProcessIndex = 0;
            OnInputProces();
        }
    }

    /// <summary>
    /// Shows the device name in the header and refreshes the labels of all control entries.
    /// </summary>
    private void OnParseControls()
    {
        headerControllerType.SetText(InputController.GetCurrentDeviceName());
        InputController.OnParseInput(controlParts);
    }

    /// <summary>
    /// Resets bindings and then refreshes the control labels from the reset state.
    /// </summary>
    private void OnResetControl()
    {
        InputController.OnResetInput();
        InputController.OnParseInput(controlParts);
    }

    #endregion

    #region Assign Panel 

    [Space(6)]
    [Header("Assign Panel")]
    public GameObject assignPanel;
    public TextMeshProUGUI assignButtonName;
    /// <summary>
    /// True while a rebind is waiting for input; Update skips all pause handling while it is set.
    /// </summary>
    bool AssignControlsActive = false;
    #endregion

    [Space(6)]
    public Color selectedButton;
    public Color disabledButton;
    public Color sound_disabledButton;

    [ReadOnly]
    public MenuMain _menuMain;

    /// <summary>
    /// Turns off both panels and resets their cursors to (0, 0), repainting both so no stale
    /// highlight remains when a panel is reopened.
    /// </summary>
    private void OnHidePanels()
    {
        //SOUND SETTINGS
        soundSettingsActive = false;
        panelSound.SetActive(false);

        SoundIndex = 0;
        SoundSubIndex = 0;

        OnSelectSound(SoundIndex, SoundSubIndex);

        //CONTROL SETTINGS
        controllerSettingsActive = false;
        panelControls.SetActive(false);


        ControlIndex = 0;
        ControlSubIndex = 0;

        OnSelectControl(ControlIndex, ControlSubIndex);
    }

    /// <summary>
    /// Hides the pause menu first so time scale and move input are restored before the reload
    /// starts.
    /// </summary>
    public void PauseRestartGame()
    {
        OnHidePauseMenu();
        OnReLoadLevel();
    }

    /// <summary>
    /// Toggles pause on the popup's active state; requests are ignored while a tween on
    /// PopupBackground is still running.
    /// </summary>
    public void PauseResumeGame()
    {
        if (LeanTween.isTweening(PopupBackground)) return;

        if (PausePopup.activeSelf)
        {
            AlphaCanvas.OnManageWishlistButton(false);

            OnHidePauseMenu();
            currentMenuStep = menuStep.GamePlay;
            Cursor.visible = false;
        }
        else
        {
            AlphaCanvas.OnManageWishlistButton(true);

            currentMenuStep = menuStep.GamePause;
            // The current move-input state is saved before disabling it so resuming can put it
            // back.
            prevStateOfMoveInput = GameLogic.IsMoveInputEnabled;
            GameLogic.IsMoveInputEnabled = false;

            InputController.OnSettingsOpen();

            OnParseControls();
            OnParseSound();
            
            // Opens with button 2 highlighted, which is the resume action.
            pauseButtonIndex = 2;
            OnSelectPauseButton(pauseButtonIndex);

            PopupBackground.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            PopupBackground.SetActive(true);
            // Open tweens ignore time scale because time is frozen at the end of this branch.
            LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), globalBackgroundAlpha, 0.25f).setIgnoreTimeScale(true);

            PausePopup.transform.localScale = Vector3.zero;
            PausePopup.SetActive(true);
            
            Cursor.visible = true;
            LeanTween.scale(PausePopup, Vector3.one, 0.25f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutBack);
            Time.timeScale = 0;
        }
    }

    /// <summary>
    /// True from OnShowLoading until the loading screen's fade-out finishes; Update only spins the
    /// icon while it is set.
    /// </summary>
    bool isLoadingActive = false;

    void OnUpdateLoading()
    {
        if (!isLoadingActive) return;
        // Spins the icon at 200 degrees per second of frame time.
        LoadingIcon.Rotate(Vector3.back * Time.deltaTime * 200);
    }

    /// <summary>
    /// Fades the loading screen in over 0.25 seconds and starts the async load only once the screen
    /// is fully opaque, so the scene switch is hidden behind it.
    /// </summary>
    public void OnShowLoading()
    {
        LoadingScreen.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        LoadingScreen.SetActive(true);
        AlphaCanvas.OnManageWishlistButton(false);

        LeanTween.alpha(LoadingScreen.GetComponent<RectTransform>(), 1, 0.25f).setOnComplete(() =>
        {
            StartCoroutine(WaitForFade());
        });

        LeanTween.scale(LoadingIcon.gameObject, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutBack).setDelay(0.125f);

        isLoadingActive = true;
    }

    /// <summary>
    /// Scales the icon away and clears isLoadingActive only after the fade-out completes, so menu
    /// input stays blocked until then.
    /// </summary>
    public void OnHideLoading()
    {
        LeanTween.scale(LoadingIcon.gameObject, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);

        LeanTween.alpha(LoadingScreen.GetComponent<RectTransform>(), 0, 0.25f).setOnComplete(() =>
        {
            LoadingScreen.SetActive(false);
            isLoadingActive = false;
        });
    }

    /// <summary>
    /// Shows the results screen with a staged sequence: header drops from y 160 over 0.3 s, the
    /// middle strip widens from 0 to 1280 after 0.4 s, the bottom rises from -160 after 1 s, and
    /// the progress animation starts at 0.5 s.
    /// </summary>
    public void OnShowLevelCompleted(float time, int sideTasksCompleted, int mainTasksCompleted)
    {
        currentMenuStep = menuStep.GameCompleted;

        PopupBackground.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        PopupBackground.SetActive(true);
        LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), globalBackgroundAlpha, 0.25f).setIgnoreTimeScale(true);

        TimeSpan timeSpan = TimeSpan.FromSeconds(time);
        // 75.5 seconds gives minutes 1, seconds 15 and milliseconds 500, shown as "01:15:500".
        completedTotalTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
        completedOverallText.text = GameProgress.Instance.OnGetLevelCompletedProcentFromTasks(mainTasksCompleted, sideTasksCompleted, currentZoneIndex, currentLevelIndex);
        completedSideTaskText.text = GameProgress.Instance.OnGetLevelSideTaskValue(sideTasksCompleted, currentZoneIndex, currentLevelIndex);
        completedSpecialText.text = GameProgress.Instance.OnGetLevelSecretsInfo(currentZoneIndex, currentLevelIndex);

        completedTopHeader.anchoredPosition = new Vector2(0, 160);
        LeanTween.move(completedTopHeader, Vector3.zero, 0.3f).setEase(LeanTweenType.easeOutBack);

        Vector2 sizeMid = completedMidHolder.sizeDelta;
        sizeMid.x = 0;
        completedMidHolder.sizeDelta = sizeMid;
        // The local size copy is updated and reassigned on each tween step because sizeDelta
        // returns a value, not a reference.
        LeanTween.value(completedMidHolder.gameObject, value =>
        {
            sizeMid.x = value;
            completedMidHolder.sizeDelta = sizeMid;
        }, 0, 1280, 0.5f).setEase(LeanTweenType.easeInSine).setDelay(0.4f);

        completedBottomHolder.anchoredPosition = new Vector2(0, -160);
        LeanTween.move(completedBottomHolder, Vector3.zero, 0.4f).setEase(LeanTweenType.easeOutBack).setDelay(1f);


        completedAnim.currentProgress = GameProgress.Instance.OnGetLevelCompletedValue(mainTasksCompleted, sideTasksCompleted, currentZoneIndex, currentLevelIndex);
        LeanTween.delayedCall(0.5f, () =>
        {
            completedAnim.OnStartAnim();
        });


        LevelCompleted.SetActive(true);
        Cursor.visible = true;
    }

    /// <summary>
    /// Hides the results screen and backdrop at once, without a tween, and resets the progress
    /// animation for next time.
    /// </summary>
    private void OnHideLevelCompleted()
    {
        LevelCompleted.SetActive(false);
        PopupBackground.SetActive(false);

        completedAnim.OnReset();
    }

    public void OnExitLevelCompleted()
    {
        OnHideLevelCompleted();
        OnLoadMainMenu();
    }

    private bool levelFailedActive = false;

    /// <summary>
    /// Guarded so repeated failure calls open the popup only once until it is hidden.
    /// </summary>
    public void OnShowLevelFailed()
    {
        if (levelFailedActive) return;

        currentMenuStep = menuStep.GameOver;
        levelFailedActive = true;

        PopupBackground.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        PopupBackground.SetActive(true);
        LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), globalBackgroundAlpha, 0.25f).setIgnoreTimeScale(true);

        LevelFailed.transform.localScale = Vector3.zero;
        LevelFailed.SetActive(true);

        LeanTween.scale(LevelFailed, Vector3.one, 0.25f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutBack);

        Cursor.visible = true;
    }

    /// <summary>
    /// Clears the guard immediately, while the popup and backdrop finish tweening out.
    /// </summary>
    private void OnHideLevelFailed()
    {
        levelFailedActive = false;
        LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), 0, 0.25f);

        LeanTween.scale(LevelFailed, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            LevelFailed.SetActive(false);
            PopupBackground.SetActive(false);
        });
    }

    public void OnExitLevelFailed()
    {
        OnHideLevelFailed();
        OnLoadMainMenu();
    }

    /// <summary>
    /// Reloads by the stored zone and level rather than by the active scene name.
    /// </summary>
    public void OnRestartLevel()
    {
        OnHideLevelFailed();

        OnLoadLevel(currentZoneIndex, currentLevelIndex);
        Cursor.visible = false;
    }

    public delegate void KeypadAction(int value);
    public event KeypadAction OnKeypadAction;

    /// <summary>
    /// Raises OnKeypadAction with the value passed in; nothing happens when no handler is attached.
    /// </summary>
    public void OnActivateKeypadButton(int index)
    {
        if (OnKeypadAction != null)
        {
            OnKeypadAction(index);
        }
    }

    /// <summary>
    /// Finds the first keypad button at the given grid cell and raises the action with its list
    /// position, not its grid indices.
    /// </summary>
    public void OnActivateKeypadFromKey(int index, int subIndex)
    {
        for (int i = 0; i < gameKeypadButtons.Count; i++)
        {
            if(gameKeypadButtons[i].mainIndex == index && gameKeypadButtons[i].subIndex == subIndex)
            {
                OnActivateKeypadButton(i);
                return;
            }
        }
    }

    /// <summary>
    /// Fades in only the button at the cell and stores the cell as the cursor, so Update continues
    /// from it.
    /// </summary>
    public void OnSelectKeypadButton(int index = 0, int subIndex = 0)
    {
        for (int i = 0; i < gameKeypadButtons.Count; i++)
        {
            gameKeypadButtons[i].fadeIn = (gameKeypadButtons[i].mainIndex == index && gameKeypadButtons[i].subIndex == subIndex) ? true : false;
        }

        gameKeypadButtonIndex = index;
        gameKeypadButtonSubIndex = subIndex;
    }

    [Space(5)]
    [Header("Game Keypad")]
    public List<SimpleButton> gameKeypadButtons = new List<SimpleButton>();
    public TextMeshProUGUI keypadTextHolder;

    /// <summary>
    /// Guards the keypad against being opened or closed twice.
    /// </summary>
    bool LevelKeypadActive;

    /// <summary>
    /// Disables gameplay input and opens the keypad with cell (1, 1) selected.
    /// </summary>
    public void OnShowKeypad()
    {
        if (LevelKeypadActive) return;

        GameLogic.IsInputEnabled = false;

        OnSelectKeypadButton(1, 1);

        LevelKeypadActive = true;
        currentMenuStep = menuStep.GameKeypad;

        PopupBackground.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        PopupBackground.SetActive(true);
        LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), globalBackgroundAlpha, 0.25f).setIgnoreTimeScale(true);

        LevelKeypad.transform.localScale = Vector3.zero;
        LevelKeypad.SetActive(true);

        LeanTween.scale(LevelKeypad, Vector3.one, 0.25f).setIgnoreTimeScale(true).setEase(LeanTweenType.easeOutBack);

        Cursor.visible = true;
    }

    /// <summary>
    /// Restores gameplay input and returns to GamePlay at once; the popup and backdrop are
    /// deactivated after the scale tween ends.
    /// </summary>
    public void OnHideKeypad()
    {
        if (!LevelKeypadActive) return;

        LevelKeypadActive = false;

        GameLogic.IsInputEnabled = true;

        currentMenuStep = menuStep.GamePlay;
        LeanTween.alpha(PopupBackground.GetComponent<RectTransform>(), 0, 0.25f);

        LeanTween.scale(LevelKeypad, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack).setOnComplete(() =>
        {
            LevelKeypad.SetActive(false);
            PopupBackground.SetActive(false);
        });

        Cursor.visible = false;
    }
}
