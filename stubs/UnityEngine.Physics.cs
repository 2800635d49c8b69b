// Stand-in for the engine's physics (UnityEngine): forces change a body's velocity, but nothing moves a body except the game; collider bounds and box/ray queries against them; no simulation, no collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1 }
    public enum CollisionDetectionMode { Discrete = 0, ContinuousSpeculative = 3 }
    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezeRotation = 112
    }

    public class PhysicMaterial : Object { }

    /// <summary>A body without a simulation: forces change its velocity; nothing moves it but the game.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get => v; set { v = value; sleeping = false; } }
        public Vector3 angularVelocity { get => w; set { w = value; sleeping = false; } }
        Vector3 v, w;
        bool sleeping;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
        public CollisionDetectionMode collisionDetectionMode;
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Sets the transform at once; Unity moves the body to this position during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void WakeUp() { sleeping = false; }
        /// <summary>
        /// Nothing in this stub ever sets sleeping to true, so this is always false; Unity lets a
        /// body at rest fall asleep.
        /// </summary>
        public bool IsSleeping() => sleeping;

        // Velocity change of a force under a mode: Force F*dt/m, Acceleration a*dt, Impulse F/m, VelocityChange v.
        static Vector3 Change(Vector3 f, ForceMode mode, float m) => mode switch
        {
            ForceMode.Force => f * (Time.fixedDeltaTime / m),
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / m,
            _ => f,
        };
        /// <summary>
        /// Velocity changes at once, even on a kinematic body; Unity gathers forces for the next
        /// physics step and ignores them on kinematic bodies.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Change(force, mode, mass); }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeForce(new Vector3(x, y, z), mode); }
        /// <summary>
        /// Divides by mass on every axis; Unity turns torque into spin through the body's inertia
        /// tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocity += Change(torque, mode, mass); }
        /// <summary>Pushes away from the centre (lowered by upwardsModifier), fading linearly to zero at the radius; radius 0 is full force everywhere.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            d.y += upwardsModifier;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce(d.normalized * (explosionForce * scale), mode);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public Bounds bounds { get { Box(out Vector3 min, out Vector3 max); return new Bounds((min + max) * 0.5f, max - min); } }

        /// <summary>World axis-aligned box around the collider's local box (centre, size) as the transform places it.</summary>
        internal virtual void Box(out Vector3 min, out Vector3 max) { LocalBox(Vector3.zero, Vector3.one, out min, out max); }

        internal void LocalBox(Vector3 c, Vector3 size, out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -size.x : size.x, (i & 2) == 0 ? -size.y : size.y, (i & 4) == 0 ? -size.z : size.z) * 0.5f);
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override void Box(out Vector3 min, out Vector3 max) { LocalBox(center, size, out min, out max); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override void Box(out Vector3 min, out Vector3 max)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center);
            min = c - new Vector3(r, r, r);
            max = c + new Vector3(r, r, r);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override void Box(out Vector3 min, out Vector3 max)
        {
            float h = Math.Max(height, 2f * radius), d = 2f * radius;
            LocalBox(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d), out min, out max);
        }
    }

    /// <summary>
    /// Has no Box override, so its bounds and every query use a unit cube placed by the transform
    /// instead of sharedMesh, unlike Unity, which uses the mesh.
    /// </summary>
    public class MeshCollider : Collider
    {
        public bool convex;
        public Mesh sharedMesh;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
        public Vector3 anchor, connectedAnchor;
        public Vector3 axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true, enableCollision, enablePreprocessing = true;
    }

    public class FixedJoint : Joint { }

    public class HingeJoint : Joint
    {
        bool rested;
        Quaternion rest;
        Quaternion Relative => Quaternion.Inverse(connectedBody != null ? connectedBody.transform.rotation : Quaternion.identity) * transform.rotation;

        /// <summary>Degrees turned about axis since the first read (the rest pose), between -180 and 180.</summary>
        public float angle
        {
            get
            {
                if (!rested) { rest = Relative; rested = true; }
                Quaternion d = Quaternion.Inverse(rest) * Relative;
                Vector3 a = axis.normalized;
                float twist = 2f * (float)Math.Atan2(d.x * a.x + d.y * a.y + d.z * a.z, d.w) * 57.29578f;
                return twist > 180f ? twist - 360f : twist < -180f ? twist + 360f : twist;
            }
        }
    }

    public class SpringJoint : Joint
    {
        public float spring = 10f, damper = 0.2f, minDistance, maxDistance;
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
        public float separation { get; set; }
    }

    /// <summary>What a collision message carries; tests build one and send it with SendMessage.</summary>
    public class Collision
    {
        Rigidbody body;
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get => body != null ? body : collider != null ? collider.attachedRigidbody : null; set => body = value; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
        public Transform transform => gameObject != null ? gameObject.transform : null;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    /// <summary>Queries answered from the bounds of the enabled colliders of active objects.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static void ResetState() { gravity = new Vector3(0f, -9.81f, 0f); }

        /// <summary>
        /// Does nothing; in Unity it stops contacts between the two colliders, and this stub makes
        /// no contacts.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }
        public static void RebuildBroadphaseRegions(Bounds worldBounds, int subdivisions) { }

        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore))
                    list.Add(c);
            return list;
        }

        static bool Overlaps(Collider c, Vector3 min, Vector3 max)
        {
            c.Box(out Vector3 a, out Vector3 b);
            return a.x <= max.x && b.x >= min.x && a.y <= max.y && b.y >= min.y && a.z <= max.z && b.z >= min.z;
        }

        /// <summary>The axis-aligned half size of a box of halfExtents turned by orientation (default(Quaternion) counts as identity).</summary>
        static Vector3 Turned(Vector3 h, Quaternion q)
        {
            if (q.x == 0f && q.y == 0f && q.z == 0f) return h;
            Vector3 x = q * new Vector3(h.x, 0f, 0f), y = q * new Vector3(0f, h.y, 0f), z = q * new Vector3(0f, 0f, h.z);
            return new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 h = Turned(halfExtents, orientation);
            // Tests each collider's world axis-aligned bounds, not its shape, so a sphere or a
            // turned box can count as overlapping near its corners where Unity's exact shape test
            // would not.
            return Candidates(layerMask, queryTriggerInteraction).FindAll(c => Overlaps(c, center - h, center + h)).ToArray();
        }

        /// <summary>Slab test of a ray against a box grown by grow on each side; a ray starting inside misses (as the engine's rays do), a sweep starting inside hits at 0.</summary>
        static bool Cast(Collider c, Vector3 o, Vector3 d, float maxDistance, Vector3 grow, bool sweep, out RaycastHit hit)
        {
            c.Box(out Vector3 cmin, out Vector3 cmax);
            Vector3 min = cmin - grow, max = cmax + grow;
            hit = new RaycastHit { collider = c };
            float near = 0f, far = maxDistance;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(di) < 1e-8f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (axis < 0) return sweep;
            hit.distance = near;
            Vector3 p = o + d * near;
            hit.point = new Vector3(Math.Clamp(p.x, cmin.x, cmax.x), Math.Clamp(p.y, cmin.y, cmax.y), Math.Clamp(p.z, cmin.z, cmax.z));
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 o, Vector3 direction, float maxDistance, Vector3 grow, bool sweep, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in Candidates(layerMask, q))
                if (Cast(c, o, d, maxDistance, grow, sweep, out RaycastHit hit)) hits.Add(hit);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The ray meets each collider's axis-aligned bounds, not its shape, so hits, distance
            // and point can differ from Unity's for spheres, capsules and turned boxes.
            List<RaycastHit> hits = CastAll(origin, direction, maxDistance, Vector3.zero, false, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The swept box becomes the axis-aligned box around the turned box, added onto each
            // collider's bounds, so hits can come earlier than in Unity's exact sweep.
            return CastAll(center, direction, maxDistance, Turned(halfExtents, orientation), true, layerMask, queryTriggerInteraction).ToArray();
        }
    }
}
