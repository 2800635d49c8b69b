/*
 * Keeps one scene-wide pool of bubble items. Showing a bubble claims the first free item for an
 * object, hiding clears every item that follows that object, and HasActiveBubble reports whether
 * any item follows it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BubbleController : MonoBehaviour
{
    public static BubbleController Instance { get; private set; }

    private void Awake(){
        // The first instance becomes the singleton; later duplicates destroy their own game
        // object.
        if(Instance == null) Instance = this;
        else if(Instance != this) Destroy(gameObject);
    }

    [SerializeField]
    List<BubbleItem> listOfBubbles = new List<BubbleItem>();

    public void OnManageBubble(GameObject activeObj, bool isVisible, Sprite icon = null, float offsetY = 0.0f){
        foreach (var item in listOfBubbles)
        {
            if(isVisible)
            {
                // If no item is free, no bubble is shown.
                if(item.isFree){
                    item.OnAssign(activeObj, icon, new Vector3(0, offsetY, 0));
                    break;
                }
            }
            else
            {
                if(item.isFollowing(activeObj))
                {
                    item.OnClear();
                }
            }
        }
    }

    public bool HasActiveBubble(GameObject activeObj){
        foreach (var item in listOfBubbles)
        {
            if(item.isFollowing(activeObj)){
                return true;
            }
        }

        return false;
    }
}
