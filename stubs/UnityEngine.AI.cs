// Stand-in for the engine's navigation (UnityEngine.AI): a NavMeshAgent that walks a straight line to its destination each frame.
using System;

namespace UnityEngine.AI
{
    /// <summary>No nav mesh: the path is the straight line from the agent to the destination.</summary>
    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent() { Engine.Updated += Tick; }

        public float speed = 3.5f, stoppingDistance;
        public bool updateRotation = true, isStopped;
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; private set; }
        Vector3 target, sim;
        bool placed, follow = true;

        // The simulated position: the transform's while updatePosition is on, else where nextPosition was left.
        Vector3 Sim() { if (!placed || follow) { sim = transform.position; placed = true; } return sim; }

        public Vector3 destination { get => hasPath ? target : Sim(); set => SetDestination(value); }
        public bool SetDestination(Vector3 target) { this.target = target; hasPath = true; return true; }
        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }
        public float remainingDistance => hasPath ? Vector3.Distance(Sim(), target) : 0f;
        public Vector3 nextPosition
        {
            get => Sim();
            set { sim = value; placed = true; if (follow) transform.position = value; }
        }
        public bool updatePosition
        {
            get => follow;
            set { Sim(); follow = value; if (value) transform.position = sim; }
        }

        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (NavMeshAgent a in Object.FindObjectsOfType<NavMeshAgent>())
            {
                if (!a.isActiveAndEnabled) continue;
                Vector3 p = a.Sim(), to = a.target - p;
                float left = to.magnitude;
                if (!a.hasPath || a.isStopped || dt <= 0f || left <= Math.Max(a.stoppingDistance, 1e-4f)) { a.velocity = Vector3.zero; continue; }
                Vector3 dir = to / left, step = dir * Math.Min(a.speed * dt, left);
                a.velocity = step / dt;
                a.nextPosition = p + step;
                if (a.updateRotation && (dir.x != 0f || dir.z != 0f)) a.transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.z));
            }
        }
    }
}
