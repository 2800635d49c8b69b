/*
 * Routes pointer events on a settings entry to whichever settings controller singleton exists,
 * using mainIndex and subIndex to identify the entry. GameSettings takes priority: clicks and
 * hovers are sent to the change or select handler for its currentCategory. Only when GameSettings
 * is absent does MenuController get them, and then only in the GamePause step, where the
 * overrideCategory string picks the sound or control handler. Hovering paints selectImage with the
 * controller's selected colour, and leaving paints it with a disabled colour unless an override is
 * configured.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettingButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {

    public Image selectImage;
    public int mainIndex;
    public int subIndex;
    /// <summary>
    /// The default of all four components at zero means no override. OnPointerExit uses the
    /// controller's disabled colour unless overrideDisabledValue is set, so that flag is needed to
    /// actually apply transparent black.
    /// </summary>
    public Color overrideDisabled = new Color32(0,0,0,0);
    public bool overrideDisabledValue = false;

    /// <summary>
    /// Read only on the MenuController path. Any other value makes clicks do nothing and hovers
    /// only change the highlight.
    /// </summary>
    [Space(5)]
    public string overrideCategory = ""; // "sound" "controller"

    public void OnPointerClick(PointerEventData eventData){

        if(GameSettings.Instance != null) { 

            if(GameSettings.Instance.currentCategory == SettingCategory.Controls) {
                GameSettings.Instance.OnChangeControlValue(mainIndex, subIndex);
            } else if (GameSettings.Instance.currentCategory == SettingCategory.Sound) {
                GameSettings.Instance.OnChangeSoundValue(mainIndex, subIndex);
            } else if (GameSettings.Instance.currentCategory == SettingCategory.Graphics) {
                GameSettings.Instance.OnChangeGraphicValue(mainIndex, subIndex);
            } else if (GameSettings.Instance.currentCategory == SettingCategory.Other) {
                GameSettings.Instance.OnChangeOtherValue(mainIndex, subIndex);
            }
        
        }else if(MenuController.Instance != null){

            // Outside the pause step, clicks on the MenuController path are ignored.
            if (MenuController.Instance.currentMenuStep == menuStep.GamePause) {

                if (overrideCategory == "sound") {

                    MenuController.Instance.OnChangeSoundValue(mainIndex, subIndex);

                } else if (overrideCategory == "controller") {

                    MenuController.Instance.OnChangeControlValue(mainIndex, subIndex);

                }
            } else {
                return;
            }

        }else{
            return;
        }




    }

    public void OnPointerEnter(PointerEventData eventData) {

        if(GameSettings.Instance != null){

            // The highlight is applied before the category checks, so it shows even when no
            // category branch matches.
            selectImage.color = GameSettings.Instance.selectedButton;

            // In CategoryChoose the current category is activated first. The checks below read
            // currentCategory again, so if activation changes it, the matching select handler runs
            // in the same hover.
            if (GameSettings.Instance.currentCategory == SettingCategory.CategoryChoose) {
                GameSettings.Instance.OnActivateCurrentCategory();
            }

            if (GameSettings.Instance.currentCategory == SettingCategory.Controls) {
                GameSettings.Instance.OnSelectControl(mainIndex, subIndex);
            } else if (GameSettings.Instance.currentCategory == SettingCategory.Sound) {
                GameSettings.Instance.OnSelectSound(mainIndex, subIndex);
            } else if (GameSettings.Instance.currentCategory == SettingCategory.Graphics) {
                GameSettings.Instance.OnSelectGraphics(mainIndex, subIndex);
            } else if (GameSettings.Instance.currentCategory == SettingCategory.Other) {
                GameSettings.Instance.OnSelectOther(mainIndex, subIndex);
            }


        }else if(MenuController.Instance != null){

            // The highlight is set before the pause check, so it is applied even in menu steps
            // where the select handlers are skipped.
            selectImage.color = MenuController.Instance.selectedButton;

            if (MenuController.Instance.currentMenuStep == menuStep.GamePause) {

                if (overrideCategory == "sound") {

                    MenuController.Instance.OnSelectSound(mainIndex, subIndex);

                } else if (overrideCategory == "controller") {

                    MenuController.Instance.OnSelectControl(mainIndex, subIndex);

                }
            } else {

                return; 

            }

        }else{
            
            return;
            
        }

    }

    public void OnPointerExit(PointerEventData eventData) {

        // The override counts as unset only when every component is zero and overrideDisabledValue
        // is false. For example, (0,0,0,0.5) is applied as the exit colour.
        if (overrideDisabled.r == 0 && overrideDisabled.g == 0 && overrideDisabled.b == 0 && overrideDisabled.a == 0 && !overrideDisabledValue) {

            // GameSettings' disabled colour is preferred, and MenuController's is used when
            // GameSettings is absent.
            selectImage.color = GameSettings.Instance != null ? GameSettings.Instance.disabledButton : MenuController.Instance.disabledButton;

        } else {

            selectImage.color = overrideDisabled;

        }

        // Only GameSettings is told that the entry lost focus. The MenuController path gets no
        // exit notification.
        if (GameSettings.Instance != null) {
            GameSettings.Instance.OnDeactivateCurrentCategory(mainIndex, subIndex);
        }

    }

}
