using UnityEngine;

/// <summary>
/// Base class for interactable items. Every interaction does nothing unless a subclass overrides
/// it.
/// </summary>
public class ItemBase : MonoBehaviour
{
    [Header("Accepts Hold Input")]
    public bool acceptHold;

    [Space(5)]
    public ItemType itemType;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public virtual void InteractHold()
    {
        return;
    }

    public virtual void Interact(GameObject interactor)
    {
        return;
    }

    public virtual void Interact()
    {
        return;
    }

    public virtual void StopInteract()
    {
        return;
    }

    /// <summary>
    /// Moves the item up to its grandparent in the hierarchy. The item must have a parent.
    /// </summary>
    public virtual void OnDeatach()
    {
        transform.SetParent(transform.parent.parent);
    }
}
