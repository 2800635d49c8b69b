using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

/// <summary>
/// The main menu's settings screen: category buttons (0 controls, 1 sound, 2 graphics, 3 other, the
/// order of SettingCategory) and one panel each. Sound and controls work as MenuController's pause
/// panels. Graphics and other rows step SettingsController's selectors: subIndex 1 steps back, 2
/// forward. Graphics rows: 0 resolution, 1 fullscreen, 2 anti-aliasing, 3 vsync, 4 shadows, and any
/// other row applies them. Other rows: 0 post-process, 1 pumpkin, applied at once.
/// </summary>
public class GameSettings : MonoBehaviour
{
    [System.Serializable]
    public class SoundZones
    {
        public int mainIndex;
        public int subIndex;
        public TextMeshProUGUI textField;
        public Image selectImage;
    }

    [System.Serializable]
    public class ControlZones
    {
        public int mainIndex;
        public int subIndex;
        public Image selectImage;
        public KeyFunction func = KeyFunction.Null;
        public List<int> mapID = new List<int>();
        public TutorialActionButton visualButtonP;
        public TutorialActionButton visualButtonN;
    }

    public static GameSettings Instance { get; private set; }

    [HideInInspector]
    public SettingCategory currentCategory = SettingCategory.CategoryChoose;
    public Color selectedButton;
    public Color disabledButton;

    [SerializeField] private List<SimpleButton> categoryButtons = new List<SimpleButton>();
    [SerializeField] private List<GameObject> categoryPanels = new List<GameObject>();
    [Space(5)]
    [SerializeField] private List<SoundZones> soundParts = new List<SoundZones>();
    [SerializeField] private List<ControlZones> controlParts = new List<ControlZones>();
    [SerializeField] private List<SoundZones> graphicParts = new List<SoundZones>();
    [SerializeField] private List<SoundZones> otherParts = new List<SoundZones>();
    [Space(5)]
    [SerializeField] private TextMeshProUGUI headerControllerType;
    [SerializeField] private GameObject assignPanel;
    [SerializeField] private TextMeshProUGUI assignButtonName;

    private int categoryIndex;
    private int rowIndex;
    private int cellIndex;
    private bool assignControlsActive;
    private ControlZones assignZone;
    private int assignStep;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// MenuMain calls this each time it opens the screen: every panel shows the current values and
    /// the cursor starts on the first category.
    /// </summary>
    public void OnSetForShow()
    {
        InputController.OnSettingsOpen();
        OnParseSound();
        OnParseControls();
        SettingsController.Instance.OnResetGraphicTesters();
        for (int row = 0; row < 5; row++)
        {
            // A step forward and one back leaves the selector on the value in use and returns its text.
            OnStepGraphic(row, true);
            OnSetRowText(graphicParts, row, OnStepGraphic(row, false));
        }
        SettingsController.Instance.OnResetGraphicTesters();
        OnSetRowText(otherParts, 0, SettingsController.Instance.OnGetPostProcessValue());
        OnSetRowText(otherParts, 1, SettingsController.Instance.OnGetPumpkinValue());
        OnSelectCategory(0);
    }

    /// <summary>
    /// Highlights the category button and shows its panel; the cursor stays on the category buttons.
    /// </summary>
    public void OnSelectCategory(int index)
    {
        currentCategory = SettingCategory.CategoryChoose;
        categoryIndex = index;
        for (int i = 0; i < categoryButtons.Count; i++)
        {
            categoryButtons[i].colorFadeIn = categoryButtons[i].mainIndex == index;
        }
        for (int i = 0; i < categoryPanels.Count; i++)
        {
            categoryPanels[i].SetActive(i == index);
        }
        OnSelectCell(-1, -1);
    }

    /// <summary>
    /// Moves the cursor from the category buttons into the shown panel, on its first row.
    /// </summary>
    public void OnActivateCurrentCategory()
    {
        currentCategory = (SettingCategory)categoryIndex;
        OnSelectCell(0, 1);
    }

    /// <summary>
    /// Leaving the selected cell with the pointer hands the cursor back to the category buttons.
    /// </summary>
    public void OnDeactivateCurrentCategory(int mainIndex, int subIndex)
    {
        if (currentCategory != SettingCategory.CategoryChoose && !assignControlsActive && mainIndex == rowIndex && subIndex == cellIndex)
        {
            OnSelectCategory(categoryIndex);
        }
    }

    void Update()
    {
        if (MenuController.Instance.currentMenuStep != menuStep.GameSettings || assignControlsActive)
        {
            return;
        }

        if (currentCategory == SettingCategory.CategoryChoose)
        {
            if (InputController.isNavigationCancelPressed)
            {
                OnClose();
            }
            else if (InputController.isNavigationAcceptPressed || InputController.isNavigationRightPressed)
            {
                OnActivateCurrentCategory();
            }
            else if (InputController.isNavigationUpPressed)
            {
                OnSelectCategory(categoryIndex > 0 ? categoryIndex - 1 : categoryButtons.Count - 1);
            }
            else if (InputController.isNavigationDownPressed)
            {
                OnSelectCategory(categoryIndex < categoryButtons.Count - 1 ? categoryIndex + 1 : 0);
            }
            return;
        }

        if (InputController.isNavigationAcceptPressed)
        {
            OnChangeValue(rowIndex, cellIndex);
        }
        else if (InputController.isNavigationCancelPressed || (InputController.isNavigationLeftPressed && cellIndex <= 1))
        {
            OnSelectCategory(categoryIndex);
        }
        else if (InputController.isNavigationLeftPressed)
        {
            OnSelectCell(rowIndex, cellIndex - 1);
        }
        else if (InputController.isNavigationRightPressed && cellIndex < OnGetLastIndex(rowIndex))
        {
            OnSelectCell(rowIndex, cellIndex + 1);
        }
        else if (InputController.isNavigationUpPressed)
        {
            OnSelectCell(rowIndex > 0 ? rowIndex - 1 : OnGetLastIndex(-1), cellIndex);
        }
        else if (InputController.isNavigationDownPressed)
        {
            OnSelectCell(rowIndex < OnGetLastIndex(-1) ? rowIndex + 1 : 0, cellIndex);
        }
    }

    /// <summary>
    /// With row -1 the highest row of the current panel, otherwise the highest cell of that row.
    /// </summary>
    private int OnGetLastIndex(int row)
    {
        int last = 0;
        if (currentCategory == SettingCategory.Controls)
        {
            foreach (ControlZones zone in controlParts)
            {
                if (row == -1)
                {
                    last = Mathf.Max(last, zone.mainIndex);
                }
                else if (zone.mainIndex == row)
                {
                    last = Mathf.Max(last, zone.subIndex);
                }
            }
            return last;
        }
        foreach (SoundZones zone in OnGetParts())
        {
            if (row == -1)
            {
                last = Mathf.Max(last, zone.mainIndex);
            }
            else if (zone.mainIndex == row)
            {
                last = Mathf.Max(last, zone.subIndex);
            }
        }
        return last;
    }

    private List<SoundZones> OnGetParts()
    {
        return currentCategory == SettingCategory.Sound ? soundParts : (currentCategory == SettingCategory.Graphics ? graphicParts : otherParts);
    }

    private void OnSelectCell(int mainIndex, int subIndex)
    {
        if (currentCategory != SettingCategory.CategoryChoose)
        {
            subIndex = Mathf.Clamp(subIndex, 1, Mathf.Max(1, OnGetLastIndex(mainIndex)));
        }
        rowIndex = mainIndex;
        cellIndex = subIndex;
        foreach (ControlZones zone in controlParts)
        {
            OnPaint(zone.selectImage, currentCategory == SettingCategory.Controls && zone.mainIndex == mainIndex && zone.subIndex == subIndex);
        }
        foreach (List<SoundZones> parts in new List<SoundZones>[] { soundParts, graphicParts, otherParts })
        {
            foreach (SoundZones zone in parts)
            {
                OnPaint(zone.selectImage, parts == OnGetParts() && currentCategory != SettingCategory.Controls && zone.mainIndex == mainIndex && zone.subIndex == subIndex);
            }
        }
    }

    private void OnPaint(Image image, bool selected)
    {
        if (image == null)
        {
            return;
        }
        SettingButton button = image.GetComponent<SettingButton>();
        image.color = selected ? selectedButton : (button != null && button.overrideDisabledValue ? button.overrideDisabled : disabledButton);
    }

    private void OnChangeValue(int mainIndex, int subIndex)
    {
        if (currentCategory == SettingCategory.Controls)
        {
            OnChangeControlValue(mainIndex, subIndex);
        }
        else if (currentCategory == SettingCategory.Sound)
        {
            OnChangeSoundValue(mainIndex, subIndex);
        }
        else if (currentCategory == SettingCategory.Graphics)
        {
            OnChangeGraphicValue(mainIndex, subIndex);
        }
        else
        {
            OnChangeOtherValue(mainIndex, subIndex);
        }
    }

    public void OnSelectControl(int mainIndex, int subIndex)
    {
        OnSelectCell(mainIndex, subIndex);
    }

    public void OnSelectSound(int mainIndex, int subIndex)
    {
        OnSelectCell(mainIndex, subIndex);
    }

    public void OnSelectGraphics(int mainIndex, int subIndex)
    {
        OnSelectCell(mainIndex, subIndex);
    }

    public void OnSelectOther(int mainIndex, int subIndex)
    {
        OnSelectCell(mainIndex, subIndex);
    }

    #region Sound

    private void OnParseSound()
    {
        foreach (SoundZones zone in soundParts)
        {
            zone.textField.text = SettingsController.Instance.OnGetSoundVolume((SoundVolumeType)zone.mainIndex) + "%";
        }
    }

    /// <summary>
    /// subIndex 1 lowers the volume one step and any other raises it, as in the pause panel.
    /// </summary>
    public void OnChangeSoundValue(int mainIndex, int subIndex)
    {
        OnSetRowText(soundParts, mainIndex, SettingsController.Instance.OnChangeSoundVolume((SoundVolumeType)mainIndex, (subIndex == 1) ? -1 : 1) + "%");
    }

    #endregion

    #region Graphics and Other

    private string OnStepGraphic(int row, bool increase)
    {
        if (row == 0)
        {
            return SettingsController.Instance.OnGetResolution(increase);
        }
        if (row == 1)
        {
            return SettingsController.Instance.OnGetFullscreen(increase);
        }
        if (row == 2)
        {
            return SettingsController.Instance.OnGetAntiAliasing(increase);
        }
        if (row == 3)
        {
            return SettingsController.Instance.OnGetVSync(increase);
        }
        return SettingsController.Instance.OnGetShadow(increase);
    }

    /// <summary>
    /// Rows 0-4 only show the chosen value; the apply row (5 and above) sets them all at once.
    /// </summary>
    public void OnChangeGraphicValue(int mainIndex, int subIndex)
    {
        if (mainIndex < 5)
        {
            OnSetRowText(graphicParts, mainIndex, OnStepGraphic(mainIndex, subIndex > 1));
        }
        else
        {
            SettingsController.Instance.OnChangeGraphics();
        }
    }

    public void OnChangeOtherValue(int mainIndex, int subIndex)
    {
        if (mainIndex == 0)
        {
            string text = SettingsController.Instance.OnGetPostProcessStr(subIndex > 1);
            OnSetRowText(otherParts, 0, text);
            SettingsController.Instance.OnChangePostProcessValue(text == LocalizationManager.OnGetValue("MAIN_ON") ? 1 : 0);
        }
        else
        {
            OnSetRowText(otherParts, mainIndex, SettingsController.Instance.OnGetPumpkinStr(subIndex > 1));
            SettingsController.Instance.OnChangeOther();
        }
    }

    private void OnSetRowText(List<SoundZones> parts, int row, string text)
    {
        foreach (SoundZones zone in parts)
        {
            if (zone.mainIndex == row && zone.textField != null)
            {
                zone.textField.text = text;
            }
        }
    }

    #endregion

    #region Controls

    private void OnParseControls()
    {
        headerControllerType.SetText(InputController.GetCurrentDeviceName());
        InputController.OnParseInput(controlParts);
    }

    /// <summary>
    /// Row 0 switches the device (subIndex 2 next, 1 previous), row 9 resets the bindings and every
    /// other row rebinds its function, as in the pause panel.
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
            InputController.OnResetInput();
            OnParseControls();
        }
        else
        {
            assignZone = controlParts.Find(z => z.mainIndex == mainIndex && z.func != KeyFunction.Null);
            if (assignZone == null)
            {
                return;
            }
            assignControlsActive = true;
            assignPanel.SetActive(true);
            assignStep = 0;
            OnInputProces();
        }
    }

    /// <summary>
    /// The callback of InputController.OnChangeInput, once per captured input: move axes take two
    /// (horizontal left then right, vertical up then down), every other function one.
    /// </summary>
    void OnInputProces()
    {
        bool horizontal = assignZone.func == KeyFunction.MoveHorizontal;
        bool axis = horizontal || assignZone.func == KeyFunction.MoveVertical;
        if (assignStep >= (axis ? 2 : 1))
        {
            assignControlsActive = false;
            assignPanel.SetActive(false);
            OnParseControls();
            return;
        }
        AxisRange range = !axis ? AxisRange.Full : ((assignStep == 0) == horizontal ? AxisRange.Negative : AxisRange.Positive);
        string key = !axis ? assignZone.func.ToString().ToUpper() : (horizontal ? (assignStep == 0 ? "LEFT" : "RIGHT") : (assignStep == 0 ? "UP" : "DOWN"));
        assignButtonName.SetText(LocalizationManager.OnGetValue(key));
        int index = assignStep < assignZone.mapID.Count ? assignZone.mapID[assignStep] : -1;
        assignStep += 1;
        InputController.OnChangeInput((int)assignZone.func, index, range, OnInputProces);
    }

    #endregion

    /// <summary>
    /// Drops graphics choices not applied, saves, and goes back to the main logo.
    /// </summary>
    private void OnClose()
    {
        SettingsController.Instance.OnResetGraphicTesters();
        SettingsController.Instance.Save();
        MenuController.Instance._menuMain.GameSettingsCanvas.SetActive(false);
        MenuController.Instance._menuMain.OnShowMainLogo();
    }
}
