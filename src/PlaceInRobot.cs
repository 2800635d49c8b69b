/*
 * Holds an item's collider type, its mesh, and its box, sphere and mesh colliders.
 */
using UnityEngine;

public class PlaceInRobot : MonoBehaviour
{
    public ColliderType itemColliderType;
    public MeshFilter itemMesh;
    public BoxCollider cBox;
    public SphereCollider cSphere;
    public MeshCollider cMesh;
    
}
