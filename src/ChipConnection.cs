/*
 * A chip socket that captures a chip rigidbody entering its trigger and pulls it toward the socket
 * with raised drag. It lets go when the chip gets past breakDistance, when the player picks it up,
 * or when another socket takes it. ChipLED.activeConnection links each chip to at most one socket.
 * OnCheckInsert compares the captured chip's name with correctItemName and shows the result on
 * three sprites: 0 wait, 1 correct, 2 wrong.
 */
using UnityEngine;

public class ChipConnection : MonoBehaviour
{

    /// <summary>
    /// The socket's position at Awake; the chip is pulled here.
    /// </summary>
    private Vector3 pullTarget = Vector3.zero;

    private Rigidbody currentActive;
    private ChipLED currentLED;
    private float breakDistance = 1.5f;

    private string currentItemName = "";
    public string correctItemName = "";
    /// <summary>
    /// The chip's drag before capture, put back on release.
    /// </summary>
    private float dragBefore;

    [SerializeField] private ParticleSystem particleSystemHolder;
    [SerializeField] private Vector2 startSpeedActive = Vector2.zero;
    [SerializeField] private Vector2 startSpeedIdle = Vector2.zero;

    [SerializeField] private GameObject spriteCorrect;
    [SerializeField] private GameObject spriteWrong;
    [SerializeField] private GameObject spriteWait;

    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip audioSuccess;
    [SerializeField] private AudioClip audioFail;

    private void Awake()
    {
        pullTarget = transform.position;
        // Subscribed here and removed in OnDestroy, so a destroyed socket gets no pick events.
        GameLogic.Instance.OnGetMainPlayer.OnItemPicked += OnPlayerPickedItem;
    }

    private void OnDestroy()
    {
        GameLogic.Instance.OnGetMainPlayer.OnItemPicked -= OnPlayerPickedItem;
    }

    public void OnSetAcceptValue(string value)
    {
        correctItemName = value;
    }

    public bool isCorrectChipInserted => correctItemName.Equals(currentItemName);

    public void OnCheckInsert()
    {
        // With no accepted name set, the check only shows the wait state and picks the fail clip.
        if (string.IsNullOrEmpty(correctItemName))
        {
            if (audioFail)
                audioSource.clip = audioFail;

            OnManageLCD(0);
        }
        else
        {
            // 1 for a match, 2 for a mismatch, fed to OnManageLCD.
            var correctResult = correctItemName.Equals(currentItemName) ? 1 : 2;

            if (audioSuccess && correctResult == 1)
                audioSource.clip = audioSuccess;
            else if (audioFail && correctResult == 2)
                audioSource.clip = audioFail;           

            OnManageLCD(correctResult);
        }

        // If the matching clip is unassigned, the source plays whatever clip it already had.
        if (audioSource)
            audioSource.Play();
    }

    public void OnResetLCD()
    {
        OnManageLCD(0);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody == null) return;

        // Only rigidbodies whose name contains "chip" (case-sensitive) are captured.
        if (other.attachedRigidbody.name.Contains("chip") == false) return;

        // One chip per socket; others entering are ignored.
        if (currentActive != null)
        {
            return;
        }

        // A chip in the player's hands is not captured; the socket collider goes to the player's
        // OnSetIgnoreToItemInHands instead.
        if (GameLogic.Instance.OnGetMainPlayer.isHoldingObject(other.gameObject))
        {
            GameLogic.Instance.OnGetMainPlayer.OnSetIgnoreToItemInHands(GetComponent<Collider>());
            return;
        }
        
        OnManageParticles(true);
        OnManageLCD(0);

        // The ChipLED is taken from the collider's own GameObject.
        currentLED = other.GetComponent<ChipLED>();
        if (currentLED.activeConnection != null)
        {
            // A chip still held by another socket is released from it first.
            currentLED.activeConnection.OnReleaseItem();
        }

        currentLED.activeConnection = this;
        currentItemName = other.attachedRigidbody.name;
        currentActive = other.attachedRigidbody;
        dragBefore = other.attachedRigidbody.drag;
        // High drag damps the chip so the pull settles instead of oscillating.
        currentActive.drag = 10f;
    }

    private void OnManageLCD(int result)
    {
        spriteCorrect.SetActive(result == 1);
        spriteWrong.SetActive(result == 2);
        spriteWait.SetActive(result == 0);
    }

    private void OnManageParticles(bool itemActive)
    {
        var shapeModule = particleSystemHolder.shape;
        // Active state sets full spherical direction and the active speed range.
        shapeModule.sphericalDirectionAmount = itemActive ? 1f : 0f;

        var mainModule = particleSystemHolder.main;
        mainModule.startSpeed = new ParticleSystem.MinMaxCurve(itemActive ? startSpeedActive.x : startSpeedIdle.x, itemActive ? startSpeedActive.y : startSpeedIdle.y);
    }

    private void FixedUpdate()
    {
        if (currentActive != null)
        {
            // Spin is eased toward zero each physics step rather than stopped at once.
            if(currentActive.angularVelocity.magnitude > 0f)
                currentActive.angularVelocity = Vector3.Slerp(currentActive.angularVelocity, Vector3.zero, Time.fixedDeltaTime * 2f);

            var distance = Vector3.Distance(currentActive.transform.position, transform.position);
            Vector3 forceDir = pullTarget - currentActive.transform.position;

            if (forceDir.magnitude > 0.1f)
            {
                // The pull shrinks as the chip moves away, reaching zero at breakDistance.
                // Example: distance 0.5 gives factor (1.5-0.5)*76 = 76 on a direction of length
                // about 0.5. Within 0.1 no force is added.
                currentActive.AddForce(forceDir * ((breakDistance - distance) * 76f), ForceMode.Acceleration);
            }

            // Past breakDistance the chip is let go.
            if (distance > breakDistance)
            {
                OnReleaseItem();
            }
        }
    }

    private void OnReleaseItem()
    {
        // Restores drag and clears both sides of the chip-socket link before resetting the
        // visuals.
        currentActive.drag = dragBefore;
        currentActive = null;
        currentItemName = "";
        currentLED.activeConnection = null;
        currentLED = null;

        OnManageParticles(false);
        OnManageLCD(0);
    }

    /// <summary>
    /// Grabbing the captured chip releases it at once.
    /// </summary>
    private void OnPlayerPickedItem(GameObject item)
    {
        if (item != null && currentActive != null)
        {
            if (currentActive.gameObject == item)
            {
                OnReleaseItem();
            }
        }
    }
}
