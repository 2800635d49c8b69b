/*
 * An ItemBase that, on a plain Interact, runs the base behaviour, logs it and invokes
 * callbackOnActivate; the interactor overload only logs the interactor's name after the base call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class CombineBase : ItemBase
{
    public UnityEvent callbackOnActivate;
    public List<GameObject> combinedObjects = new List<GameObject>();

    public override void Interact()
    {
        base.Interact();
        
        Debug.Log("Simple Interact");

        callbackOnActivate?.Invoke();
    }

    public override void Interact(GameObject interactor)
    {
        base.Interact(interactor);

        Debug.Log("Interact with object:" + interactor.name);
    }
}
