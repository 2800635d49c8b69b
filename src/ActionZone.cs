/*
 * Shows a bubble for an object when the first listed action that targets it is enabled and not yet
 * completed, using that action's icon and height offset; OnExitZone hides any bubble that follows
 * the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionZone : MonoBehaviour
{
    [SerializeField]
    private List<CAction> listOfActivators = new List<CAction>();

    public void OnEnterZone(GameObject obj){
        foreach (var item in listOfActivators)
        {
            if(item.isActionCompleted == false && item.isActionEnabled == true && item.targetObject == obj)
            {
                BubbleController.Instance.OnManageBubble(obj, true, item.actionIcon, item.offsetY);
                break;
            }
        }
    }

    public void OnExitZone(GameObject obj){
        BubbleController.Instance.OnManageBubble(obj, false);
    }
}
