/*
 * Counts listed objects passing through a trigger, completes tasks on the TaskData components next
 * to it, and plays hit effects. Each listed collider that enters is removed from waitingObjects,
 * reported as progress, and may complete PASS_AMOUNT_TROUGH or PASS_ITEMS_TROUGH. Every entry,
 * listed or not, spawns the hit particle and plays a soft impact. A third entry, each within two
 * seconds of the last, adds the ultra particle, camera shake, hard sound and BIG_BANG_FROM_DROPS.
 * A tag containing Player shows the level-failed menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrigerTouch : MonoBehaviour
{
    public List<Collider> waitingObjects = new List<Collider>();
    /// <summary>
    /// A value of 0 turns off both the progress messages and PASS_AMOUNT_TROUGH.
    /// </summary>
    public int passObjectsTrough = 0;
    int totalObjectsToPass;

    // progress;
    public delegate void ProgressChange(string value);
    public event ProgressChange OnProgressChange;

    TaskData[] _tasksData;


    [Space(10)]
    [Header("Contact Info")]
    public ParticleSystem hitParticle;
    public Transform hitParticleParrent;
    public Vector3 hitParticleForcedPosition = Vector3.zero;
    public Vector3 hitUltraParticleForcedPosition = Vector3.zero;

    [Space(5)] public ParticleSystem ultraHitParticle;

    int interactionCount = 0;
    float interactionColldown = 0;
    int interactionsForUltra = 3;

    public AudioSource AudioImpact;
    public AudioClip ImpactSoft;
    public AudioClip ImpactHard;

    private void Awake()
    {
        _tasksData = GetComponents<TaskData>();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The count is taken before any entry removes items, so objects passed equals this total
        // minus the number still waiting.
        totalObjectsToPass = waitingObjects.Count;
    }

    // Update is called once per frame
    void Update()
    {
        if (interactionColldown > 0)
        {
            interactionColldown -= Time.deltaTime;
            if (interactionColldown <= 0)
            {
                // Two seconds with no entry resets the streak toward an ultra hit.
                interactionCount = 0;
                interactionColldown = 0;
            }
        }
    }

    /// <summary>
    /// Each call completes one unfinished task of the type, in component order. Several tasks of
    /// one type need several calls. TaskController hears of every call.
    /// </summary>
    private void OnCompletedTask(TaskType type)
    {
        foreach (var taskData in _tasksData)
        {
            if (taskData.Type == type && !taskData.isCompleted)
            {
                taskData.isCompleted = true;
                break;
            }
        }

        TaskController.Instance.OnCompletedTask(type, 1f);
    }

    void OnTriggerEnter(Collider obj)
    {
        if (waitingObjects.IndexOf(obj) != -1)
        {
            waitingObjects.Remove(obj);

            if(passObjectsTrough > 0)
            {
                // Example: with 5 listed and passObjectsTrough 3, the second listed entry sends
                // "2/3".
                var progress = (totalObjectsToPass - waitingObjects.Count) + "/" + passObjectsTrough;
                if (OnProgressChange != null)
                {
                    OnProgressChange(progress);
                }
            }

            // This fires on every listed entry once the target is reached. With passObjectsTrough
            // 3, the third, fourth and fifth entries each call OnCompletedTask.
            if ((totalObjectsToPass - waitingObjects.Count) >= passObjectsTrough && passObjectsTrough != 0)
            {
                OnCompletedTask(TaskType.PASS_AMOUNT_TROUGH);
            }

            // This fires when the last listed object passes. An empty list never gets here,
            // because IndexOf finds nothing.
            if (waitingObjects.Count <= 0)
            {
                OnCompletedTask(TaskType.PASS_ITEMS_TROUGH);
            }
        }


        // logic for particle explosion
        if (hitParticle != null)
        {
            var particle = Instantiate(hitParticle);
            if (hitParticleParrent != null)
            {
                particle.transform.SetParent(hitParticleParrent);
            }

            // A zero vector keeps the spawn position. Otherwise the position is local to the
            // parent, if one is set.
            if (hitParticleForcedPosition != Vector3.zero)
            {
                particle.transform.localPosition = hitParticleForcedPosition;
            }

            particle.Play();

            // The hit particle is removed after 1 s, the ultra particle after 3 s.
            Destroy(particle.gameObject, 1.0f);
        }

        interactionCount++;
        interactionColldown = 2f;

        if (interactionCount >= interactionsForUltra)
        {
            interactionCount = 0;
            if (ultraHitParticle != null)
            {
                var particle = Instantiate(ultraHitParticle);
                if (hitParticleParrent != null)
                {
                    particle.transform.SetParent(hitParticleParrent);
                }

                if (hitUltraParticleForcedPosition != Vector3.zero)
                {
                    particle.transform.localPosition = hitUltraParticleForcedPosition;
                }

                particle.Play();

                Destroy(particle.gameObject, 3.0f);
            }

            GameCamera.Instance.OnShakeCamera(0.2f, 1f, 0.15f);
            OnCompletedTask(TaskType.BIG_BANG_FROM_DROPS);
            this.AudioImpact.PlayOneShot(ImpactHard);
        }
        else
        {
            this.AudioImpact.PlayOneShot(ImpactSoft);
        }

        // Contains matches any tag that includes the text Player, not only the exact tag.
        if (obj.tag.Contains("Player"))
        {
            MenuController.Instance.OnShowLevelFailed();
        }
    }
}
