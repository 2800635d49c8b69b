using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's reach, a trigger beside the player. It keeps the interactable objects inside it
/// (tag containing "Int_", or an ItemBase) and works out the closest one, which the player picks
/// up or activates. Level_Base hears when the closest object changes, is activated or is picked.
/// </summary>
public class PickUpLogic : MonoBehaviour
{
    private List<GameObject> objectsInRange = new List<GameObject>();
    private GameObject objectInHands;
    private bool holdActivated;

    public GameObject closestObject { get; private set; }

    public bool ObjectAcceptsHold
    {
        get
        {
            ItemBase item = OnGetClosestItem();
            return item != null && item.acceptHold;
        }
    }

    private void Update()
    {
        OnUpdateClosest();
    }

    private void OnTriggerEnter(Collider other)
    {
        GameObject obj = OnGetInteractable(other);

        if (obj != null && !objectsInRange.Contains(obj))
        {
            objectsInRange.Add(obj);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        objectsInRange.Remove(OnGetInteractable(other));
    }

    /// <summary>
    /// A collider of a body counts as the body's object, as DestroyInside does, so compound
    /// colliders count once.
    /// </summary>
    private GameObject OnGetInteractable(Collider other)
    {
        if (other.attachedRigidbody != null && OnIsInteractable(other.attachedRigidbody.gameObject))
        {
            return other.attachedRigidbody.gameObject;
        }

        return OnIsInteractable(other.gameObject) ? other.gameObject : null;
    }

    private bool OnIsInteractable(GameObject obj)
    {
        return obj.tag.Contains("Int_") || obj.GetComponent<ItemBase>() != null;
    }

    /// <summary>
    /// Destroyed and inactive objects leave the list. The held object is never the closest. A
    /// change of the closest object dehighlights the old one and highlights the new one.
    /// </summary>
    private void OnUpdateClosest()
    {
        objectsInRange.RemoveAll(obj => obj == null || !obj.activeInHierarchy);

        GameObject closest = null;
        float closestDistance = float.MaxValue;

        foreach (GameObject obj in objectsInRange)
        {
            float distance = (obj.transform.position - transform.position).sqrMagnitude;

            if (obj != objectInHands && distance < closestDistance)
            {
                closest = obj;
                closestDistance = distance;
            }
        }

        if (closest == closestObject)
            return;

        if (closestObject != null)
            Level_Base.Instance.OnObjectDehighlight(closestObject);

        closestObject = closest;

        if (closest != null)
            Level_Base.Instance.OnObjectHighlight(closest);
    }

    private ItemBase OnGetClosestItem()
    {
        OnUpdateClosest();
        return closestObject != null ? closestObject.GetComponent<ItemBase>() : null;
    }

    /// <summary>
    /// The player picks up what this returns; it stays out of the closest choice until
    /// OnDropObject.
    /// </summary>
    public GameObject GetClousestObject()
    {
        OnUpdateClosest();
        objectInHands = closestObject;

        if (objectInHands != null)
        {
            // The dehighlight goes first, so a hint the pick shows is not hidden by it.
            OnUpdateClosest();

            Level_Base.Instance.OnObjectPickedUp(objectInHands);
        }

        return objectInHands;
    }

    public void OnDropObject()
    {
        objectInHands = null;
    }

    /// <summary>
    /// Activates the closest item, both its plain Interact and Interact with the player's object.
    /// </summary>
    public void OnActivateClousestObject()
    {
        ItemBase item = OnGetClosestItem();

        if (item == null)
            return;

        item.Interact();
        item.Interact(gameObject);

        Level_Base.Instance.OnObjectActivated(closestObject);
    }

    /// <summary>
    /// Called every frame Activate is held; the level hears of the activation once per hold.
    /// </summary>
    public void OnHoldActiveClousestObject()
    {
        ItemBase item = OnGetClosestItem();

        if (item == null)
            return;

        item.InteractHold();

        if (!holdActivated)
            Level_Base.Instance.OnObjectActivated(closestObject);

        holdActivated = true;
    }

    public void OnReleaseClousestObject()
    {
        holdActivated = false;

        ItemBase item = OnGetClosestItem();

        if (item != null)
            item.StopInteract();
    }
}
