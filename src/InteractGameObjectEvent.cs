/*
 * A serializable UnityEvent carrying a GameObject, so inspector-bound listeners receive the object
 * involved.
 */
using System;
using UnityEngine;

[Serializable]
public class InteractGameObjectEvent : UnityEngine.Events.UnityEvent<GameObject>
{
}
