/*
 * Opens the level hints while the mouse is over rectHolder during level select and closes them
 * once when the mouse leaves. mouseWasInside makes the close happen only on the frame the pointer
 * exits, so hints opened by keyboard stay open while the mouse is elsewhere.
 */
using UnityEngine;

public class MouseHelperLevel : MonoBehaviour
{
    public ZoneLevelSelect levelHolder;
    public RectTransform rectHolder;

    bool mouseWasInside;

    private void Update() {

        if(MenuController.Instance.currentMenuStep != menuStep.LevelSelect) {
            return;
        }

        if (RectTransformUtility.RectangleContainsScreenPoint(rectHolder, Input.mousePosition)) {
            if (!levelHolder.isHelperTasksVisible) {
                levelHolder.OnShowAllLevelHints();
            }
            mouseWasInside = true;
        }
        else {
            if (mouseWasInside) {
                mouseWasInside = false;
                if (levelHolder.isHelperTasksVisible) {
                    levelHolder.OnHideAllLevelHints();
                }
            }
        }
    }

}
