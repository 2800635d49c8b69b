/*
 * Tracks whether every collider in placeInZone has been set down inside a target zone. An outer
 * TargetSpot trigger marks objects as near and turns the zone red; an inner one marks them as
 * inside. An object entering the inside while clear of the outer trigger, or dropped there by the
 * player, starts a 3 second countdown. When the countdown ends or an object leaves,
 * CheckIfCompleted updates the counter with the number still missing and fades the zone green when
 * none are.
 */
using UnityEngine;
using System.Collections.Generic;

public class TargetSpotControler : MonoBehaviour
{
    public MeshRenderer zoneColor;

    /// <summary>
    /// These are the start and end colors of the current fade; Update lerps between them.
    /// </summary>
    Color32 currentColor = new Color32(0, 0, 0, 0);
    Color32 targetColor = new Color32(0, 0, 0, 0);
    bool changeColor;
    /// <summary>
    /// This value rises by 2 per second, so each fade takes 0.5 s.
    /// </summary>
    float colorChangeValue;

    /// <summary>
    /// Only colliders in this list count. Every handler ignores any other collider.
    /// </summary>
    public List<Collider> placeInZone = new List<Collider>();
    List<Collider> activeObjectsInZone = new List<Collider>();
    List<Collider> activeOutsideObjects = new List<Collider>();

    float timeCountDownForBoxInside = 3f;
    float currentTimeCountdown = 0f;

    /// <summary>
    /// This holds an object the player carried into the zone; its check waits for the drop.
    /// </summary>
    GameObject holdedObjectInHands;

    public TargetSpotCounter targetCounter;

    [Space(5)]
    [Header("Task Info")]
    public TaskData _taskData;

    private void Start()
    {
        if(targetCounter != null)
        {
            // The counter first shows the full number missing, e.g. 4 when four colliders are
            // listed.
            targetCounter.OnUpdateAmount(placeInZone.Count);
        }

        GameLogic.Instance.OnGetMainPlayer.OnItemDroped += OnPlayerDropedItem;
        GameLogic.Instance.OnGetMainPlayer.OnItemPicked += DidPickUpTarget;
    }

    private void OnDestroy()
    {
        // Paired with the subscriptions in Start. GameLogic.Instance must still exist at this
        // point.
        GameLogic.Instance.OnGetMainPlayer.OnItemDroped -= OnPlayerDropedItem;
        GameLogic.Instance.OnGetMainPlayer.OnItemPicked -= DidPickUpTarget;
    }

    // Update is called once per frame
    void Update()
    {
        // A value of 0 or below means no check is running, including the -1 set by
        // DidPickUpTarget.
        if(currentTimeCountdown > 0)
        {
            currentTimeCountdown -= Time.deltaTime;
            if(currentTimeCountdown <= 0)
            {
                CheckIfCompleted();
            }
        }

        if (changeColor)
        {
            colorChangeValue += Time.deltaTime * 2f;
            zoneColor.material.color = Color.Lerp(currentColor, targetColor, colorChangeValue);

            if(colorChangeValue >= 1)
            {
                changeColor = false;
            }
        }
    }

    public void OnAddObjectInside(Collider obj)
    {
        if(placeInZone.IndexOf(obj) == -1)
        {
            return;
        }

        if (activeObjectsInZone.IndexOf(obj) == -1)
        {
            activeObjectsInZone.Add(obj);
        }

        // An object still touching the outer trigger waits. OnRemovePossibleObject starts its
        // check once it clears the outer trigger while still inside.
        if(activeOutsideObjects.IndexOf(obj) == -1)
        {
            OnCheckIfHolding(obj.gameObject);
        }
    }



    public void OnRemoveObjectInside(Collider obj)
    {
        if (placeInZone.IndexOf(obj) == -1)
        {
            return;
        }

        if (activeObjectsInZone.IndexOf(obj) != -1)
        {
            // If the held object leaves, it is only forgotten. Any other object leaving cancels a
            // running countdown. The count is then taken at once, which also stops the counter's
            // waiting state.
            if (holdedObjectInHands != null && holdedObjectInHands == obj.gameObject)
            {
                holdedObjectInHands = null;
            }
            else
            {
                currentTimeCountdown = 0f;
            }

            activeObjectsInZone.Remove(obj);

            CheckIfCompleted();
        }
    }


    public void OnAddPossibleObject(Collider obj)
    {
        if(placeInZone.IndexOf(obj) == -1)
        {
            return;
        }

        if(activeOutsideObjects.IndexOf(obj) == -1)
        {
            activeOutsideObjects.Add(obj);
        }

        // The zone turns to warning each time a listed object enters the outer trigger.
        OnChangeTargetColor(TargetState.Warning);
    }



    public void OnRemovePossibleObject(Collider obj)
    {
        if (placeInZone.IndexOf(obj) == -1)
        {
            return;
        }

        if (activeOutsideObjects.IndexOf(obj) != -1)
        {
            activeOutsideObjects.Remove(obj);

            if(activeObjectsInZone.IndexOf(obj) != -1)
            {
                OnCheckIfHolding(obj.gameObject);
            }
        }

        // The zone returns to idle only when no listed object is left in the outer trigger.
        if(activeOutsideObjects.Count == 0)
        {
            OnChangeTargetColor(TargetState.Idle);
        }
    }

    void OnChangeTargetColor(TargetState state)
    {
        if(state == TargetState.Warning)
        {
            targetColor = new Color32(255, 25, 103, 255);
        }
        else if (state == TargetState.Idle)
        {
            targetColor = new Color32(82, 133, 255, 255);
        }
        else if (state == TargetState.Completed)
        {
            targetColor = new Color32(47, 146, 0, 255);
        }

        // The fade starts from the material's present color, so a new change midway continues from
        // wherever the last fade stopped.
        currentColor = zoneColor.material.color;
        colorChangeValue = 0;
        changeColor = true;
    }





    // player stuff
    public void DidPickUpTarget(GameObject obj)
    {
        // Picking up an object in the zone during the countdown sets it to -1, so the check ends
        // without counting, and the counter stops waiting.
        if(currentTimeCountdown > 0)
        {
            foreach (var insideObject in activeObjectsInZone)
            {
                if (insideObject.gameObject == obj)
                {
                    currentTimeCountdown = -1;
                    if (targetCounter != null)
                    {
                        targetCounter.OnSetLoadingState(false);
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// An object the main player carries into the zone is checked when the player drops it; any
    /// other starts the check at once.
    /// </summary>
    void OnCheckIfHolding(GameObject obj)
    {
        if (GameLogic.Instance.OnGetMainPlayer.isHoldingObject(obj))
        {
            holdedObjectInHands = obj;
        }
        else
        {
            OnStartCheck();
        }
    }

    // The held object is kept until it leaves the zone, so a drop after picking it up again
    // starts a new check.
    void OnPlayerDropedItem(GameObject obj)
    {
        if (holdedObjectInHands != null && holdedObjectInHands == obj)
        {
            OnStartCheck();
        }
    }

    public void OnStartCheck()
    {
        currentTimeCountdown = timeCountDownForBoxInside;

        if(targetCounter != null)
        {
            targetCounter.OnSetLoadingState(true);
        }
    }

    private void CheckIfCompleted()
    {
        // Inside objects that still touch the outer trigger are not counted. Example: with 3
        // listed, 3 inside and 1 still in the outer trigger, activeInsideObj is 2, the counter
        // shows 1 and the zone stays uncompleted.
        int activeInsideObj = activeObjectsInZone.Count;

        foreach (var insideObject in activeObjectsInZone)
        {
            foreach (var outsideObject in activeOutsideObjects)
            {
                if(outsideObject == insideObject)
                {
                    activeInsideObj--;
                    break;
                }
            }
        }

        if(targetCounter != null)
        {
            targetCounter.OnUpdateAmount(placeInZone.Count - activeInsideObj);
        }

        if (activeInsideObj >= placeInZone.Count)
        {
            OnChangeTargetColor(TargetState.Completed);
        }
    }
}
