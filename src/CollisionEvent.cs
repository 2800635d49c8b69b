using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Concrete subclass so the generic event can be serialized and edited in the Inspector.
/// </summary>
[System.Serializable]
public class CollisionEvent : UnityEvent<Collision>
{

}
