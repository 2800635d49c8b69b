using UnityEngine;

/// <summary>
/// Base for level scripts; subclasses override the virtual Awake, Start and Update and call the
/// base versions. Its other half, with those methods, is Level_Base.Lifecycle.cs.
/// </summary>
public abstract partial class Level_Base : MonoBehaviour{
}
