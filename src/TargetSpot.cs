/*
 * Passes trigger enter and exit events to the controller. They go to the inside handlers when
 * insidePart is set and to the outer, possible-object handlers otherwise.
 */
using UnityEngine;

public class TargetSpot : MonoBehaviour
{
    public bool insidePart;
    public TargetSpotControler controller;

    private void OnTriggerExit(Collider obj)
    {
        if (insidePart)
        {
            controller.OnRemoveObjectInside(obj);
        }
        else
        {
            controller.OnRemovePossibleObject(obj);
        }
    }

    void OnTriggerEnter(Collider obj)
    {
        if (insidePart)
        {
            controller.OnAddObjectInside(obj);
        }
        else
        {
            controller.OnAddPossibleObject(obj);
        }
    }
}
