/*
 * Turns the objects placed in a box-shaped area into a new object, using a list of recipes, with
 * one coroutine run for each start request. OnStartConverter starts ConverterAction only when no
 * run is in progress, and converterActive stays set until the coroutine's last step. The coroutine
 * collects the colliders in the box. For each ItemCreateData it marks which required names appear
 * in the names of objects that have rigidbodies, then picks the first recipe with every name
 * present. On a match it destroys everything inside, spawns that recipe's prefab and reports its
 * task once; otherwise it hides the objects and drops them back into the area one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemConverter : MonoBehaviour
{
    [SerializeField]
    private Transform centerOfCheck = null;
    [SerializeField]
    private Transform itemCreateParent = null;
    [Space(5)]
    [SerializeField]
    private GameObject glassToManage = null;
    [SerializeField]
    private LayerMask converterMask = 0;

    public List<ItemCreateData> listOfPossibleItems = new List<ItemCreateData>();

    private bool converterActive = false;
    /// <summary>
    /// Task names already reported, so building the same recipe again does not report its task a
    /// second time.
    /// </summary>
    private List<string> completedTaskCalls = new List<string>();

    public void OnStartConverter()
    {
        if (converterActive)
        {
            return;
        }

        converterActive = true;
        StartCoroutine(ConverterAction());
    }

    private IEnumerator ConverterAction()
    {
        // OverlapBox takes half extents, so the box is exactly the size given by centerOfCheck's
        // scale, unrotated. Trigger colliders are skipped, but colliders without a rigidbody are
        // still returned and are hidden or destroyed with the rest.
        Collider[] itemsInside = Physics.OverlapBox(centerOfCheck.position, centerOfCheck.localScale * 0.5f, Quaternion.identity, converterMask, QueryTriggerInteraction.Ignore);
        ItemCreateData targetItem = null;

        foreach (ItemCreateData itemData in listOfPossibleItems)
        {
            // Clears each recipe's results from the previous run before matching starts.
            itemData.foundReqItems.Clear();
            itemData.foundItems.Clear();
        }

        foreach (Collider placedItem in itemsInside)
        {
            // Only colliders with a rigidbody count toward a recipe.
            if (placedItem.attachedRigidbody == null)
            {
                continue;
            }

            foreach (ItemCreateData itemData in listOfPossibleItems)
            {
                foreach (string requiredItem in itemData.requiredItems)
                {
                    // Matching is by substring of the object name, so a name with extra text, such
                    // as one ending in (Clone), still matches its required name.
                    if (placedItem.name.Contains(requiredItem))
                    {
                        itemData.foundItems.Add(placedItem);

                        // This stores each required name found, once, so two objects matching the
                        // same required name count once.
                        if (!itemData.foundReqItems.Contains(requiredItem))
                        {
                            itemData.foundReqItems.Add(requiredItem);
                        }
                    }
                }
            }
        }

        // A recipe matches when its count of distinct found required names equals its count of
        // required names. The first match in list order wins.
        foreach (ItemCreateData itemData in listOfPossibleItems)
        {
            // An empty requiredItems list gives 0 == 0 and matches at once; placed objects that
            // match no required name do not block a match.
            if (itemData.requiredItems.Count == itemData.foundReqItems.Count)
            {
                targetItem = itemData;
                break;
            }
        }

        // Reset checking assuming nothing was found
        if (targetItem == null)
        {
            // Every collider found, matching or not, is hidden, and the glass stays hidden for a
            // frame before they come back.
            foreach (Collider itemPlaced in itemsInside)
            {
                itemPlaced.gameObject.SetActive(false);
            }

            glassToManage.SetActive(false);
            yield return new WaitForEndOfFrame();

            // Objects return one by one at the centre, 0.5 s apart, each pushed along -z; with
            // three objects this takes 1.5 s before the glass returns.
            foreach (Collider itemPlaced in itemsInside)
            {
                itemPlaced.transform.position = centerOfCheck.position;
                itemPlaced.gameObject.SetActive(true);
                // A collider without a rigidbody is put back but has nothing to push.
                if (itemPlaced.attachedRigidbody != null)
                {
                    itemPlaced.attachedRigidbody.AddForce(new Vector3(0, 0, -25), ForceMode.Impulse);
                }
                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForEndOfFrame();
            glassToManage.SetActive(true);
        }
        else
        {
            foreach (Collider itemPlaced in itemsInside)
            {
                // Every object in the box is destroyed, including ones that matched no required
                // name.
                Destroy(itemPlaced.gameObject);
            }

            // Destroy is deferred until the end of the frame; this wait lets it finish before the
            // new item appears.
            yield return new WaitForEndOfFrame();

            GameObject createdItem = Instantiate(targetItem.prefab, centerOfCheck.position, Quaternion.identity, itemCreateParent);
            // The prefab must carry a Rigidbody on its root, or GetComponent returns null here.
            createdItem.GetComponent<Rigidbody>().AddForce(new Vector3(0, 0, -25), ForceMode.Impulse);

            glassToManage.SetActive(false);
            // The glass stays hidden for 2 s after the item is pushed out.
            yield return new WaitForSeconds(2.0f);

            if (!string.IsNullOrEmpty(targetItem.taskItem) && 
                !completedTaskCalls.Contains(targetItem.taskItem))
            {
                completedTaskCalls.Add(targetItem.taskItem);

                // Only MainItem and SpecialItem report to TaskController; any other taskItem is
                // recorded as done but reports nothing.
                if (targetItem.taskItem == "MainItem")
                {
                    TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1.0f, TaskObjectType.Activate_1);
                }
                else if (targetItem.taskItem == "SpecialItem")
                {
                    TaskController.Instance.OnCompletedTask(TaskType.TRIGGER_OBJ, 1.0f, TaskObjectType.Activate_2);
                }
            }

            glassToManage.SetActive(true);
        }

        foreach (ItemCreateData itemData in listOfPossibleItems)
        {
            // foundReqItems stays filled here and is cleared at the start of the next run.
            itemData.foundItems.Clear();
        }

        // Released only after the whole sequence, so OnStartConverter calls during the waits are
        // ignored.
        converterActive = false;
    }
}

/// <summary>
/// One recipe: the prefab to build, the name fragments it needs and the task it reports. foundItems
/// and foundReqItems are working state that each converter run rewrites.
/// </summary>
[System.Serializable]
public class ItemCreateData
{
    public GameObject prefab = null;
    public List<string> requiredItems = new List<string>();

    [Space(5)]
    public List<Collider> foundItems = new List<Collider>();
    public List<string> foundReqItems = new List<string>();

    [Space(5)]
    public string taskItem = "";
}
