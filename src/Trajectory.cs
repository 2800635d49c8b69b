using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Predicts the path of a thrown body: gravity and drag stepped at the physics rate, as the engine
/// moves the body, stopping at the first hit.
/// </summary>
public static class Trajectory
{
    /// <summary>
    /// Returns the points of the arc from startPos over time seconds after the force is applied.
    /// The path ends where it first meets a collider of the mask (triggers ignored); hitPoints then
    /// holds that hit point, otherwise it is empty. A sphere of sphereRadius stops when its surface
    /// reaches the hit. debugDraw also draws the arc for one frame.
    /// </summary>
    public static Vector3[] GetTrajectory(Vector3 startVelocity, float drag, float mass, Vector3 startPos, Vector3 force, ForceMode mode, out Vector3[] hitPoints, LayerMask mask, float time = 1f, bool debugDraw = false, float sphereRadius = 0f)
    {
        float step = Time.fixedDeltaTime;
        Vector3 velocity = startVelocity + OnGetVelocityChange(force, mode, mass, step);
        Vector3 position = startPos;
        List<Vector3> points = new List<Vector3>() { startPos };
        hitPoints = new Vector3[0];

        for (int i = Mathf.RoundToInt(time / step); i > 0; i--)
        {
            // Drag scales the velocity by 1 - drag * step after gravity, as the engine's drag does.
            velocity += Physics.gravity * step;
            velocity *= Mathf.Clamp01(1f - drag * step);

            Vector3 move = velocity * step;
            RaycastHit hit;

            if (move != Vector3.zero && Physics.Raycast(position, move, out hit, move.magnitude + sphereRadius, mask, QueryTriggerInteraction.Ignore))
            {
                position += move.normalized * Mathf.Max(0f, hit.distance - sphereRadius);
                points.Add(position);
                hitPoints = new Vector3[] { hit.point };
                break;
            }

            position += move;
            points.Add(position);
        }

        if (debugDraw)
        {
            OnDrawPoints(points.ToArray(), Color.white, 0f);
        }

        return points.ToArray();
    }

    /// <summary>
    /// Draws the arc the body would fly with the force, from its position and velocity, for
    /// duration seconds.
    /// </summary>
    public static void DebugTrajectory(Rigidbody body, Vector3 force, ForceMode mode, Color color, float time, float duration)
    {
        Vector3[] hitPoints;
        OnDrawPoints(GetTrajectory(body.velocity, body.drag, body.mass, body.position, force, mode, out hitPoints, Physics.DefaultRaycastLayers, time), color, duration);
    }

    private static void OnDrawPoints(Vector3[] points, Color color, float duration)
    {
        for (int i = 1; i < points.Length; i++)
        {
            Debug.DrawLine(points[i - 1], points[i], color, duration);
        }
    }

    /// <summary>
    /// The velocity the force adds in one physics step; a mass of 0 or less counts as 1.
    /// </summary>
    private static Vector3 OnGetVelocityChange(Vector3 force, ForceMode mode, float mass, float step)
    {
        mass = mass > 0f ? mass : 1f;

        switch (mode)
        {
            case ForceMode.Impulse:
                return force / mass;
            case ForceMode.VelocityChange:
                return force;
            case ForceMode.Acceleration:
                return force * step;
            default:
                return force / mass * step;
        }
    }
}
