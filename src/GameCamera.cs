using UnityEngine;

/// <summary>
/// The level camera. It follows the main player at the offset it starts with, kept between the
/// limit objects on x (camLimitX1/X2) and z (camLimitZ1/Z2).
/// </summary>
public class GameCamera : MonoBehaviour
{
    public static GameCamera Instance { get; private set; }

    [Header("Limits")]
    public GameObject camLimitX1;
    public GameObject camLimitX2;
    public GameObject camLimitZ1;
    public GameObject camLimitZ2;

    [Space]
    [SerializeField] private float smoothSpeed = 4f;

    /// <summary>
    /// While true a scripted sequence holds the camera, and it does not follow the player.
    /// </summary>
    [HideInInspector]
    public bool cinemaAction = false;

    private bool smoothX = true;
    private bool smoothZ = true;
    private Vector3 followOffset;
    private Vector3 extraOffset = Vector3.zero;

    private Vector3 shakeOffset = Vector3.zero;
    private float shakeStrength;
    private float shakeTime;
    private float shakeDelay;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        Transform player = OnGetPlayer();
        if (player != null)
        {
            followOffset = transform.position - player.position;
        }
    }

    private void LateUpdate()
    {
        // The position without the last frame's shake.
        Vector3 pos = transform.position - shakeOffset;

        Transform player = OnGetPlayer();
        if (!cinemaAction && player != null)
        {
            Vector3 target = OnGetTarget(player);
            pos.x = smoothX ? Mathf.Lerp(pos.x, target.x, Time.deltaTime * smoothSpeed) : target.x;
            pos.z = smoothZ ? Mathf.Lerp(pos.z, target.z, Time.deltaTime * smoothSpeed) : target.z;
        }

        shakeOffset = Vector3.zero;
        if (shakeTime > 0f)
        {
            if (shakeDelay > 0f)
            {
                shakeDelay -= Time.deltaTime;
            }
            else
            {
                shakeTime -= Time.deltaTime;
                shakeOffset = Random.insideUnitSphere * shakeStrength;
            }
        }

        transform.position = pos + shakeOffset;
    }

    private Transform OnGetPlayer()
    {
        if (GameLogic.Instance == null || GameLogic.Instance.OnGetMainPlayer == null)
        {
            return null;
        }
        return GameLogic.Instance.OnGetMainPlayer.transform;
    }

    /// <summary>
    /// Where the camera goes for the player, within the limits.
    /// </summary>
    private Vector3 OnGetTarget(Transform player)
    {
        Vector3 target = player.position + followOffset + extraOffset;
        target.x = OnClamp(target.x, camLimitX1.transform.position.x, camLimitX2.transform.position.x);
        target.z = OnClamp(target.z, camLimitZ1.transform.position.z, camLimitZ2.transform.position.z);
        return target;
    }

    private float OnClamp(float value, float a, float b)
    {
        return Mathf.Clamp(value, Mathf.Min(a, b), Mathf.Max(a, b));
    }

    public void OnManageCameraSmoothX(bool value)
    {
        smoothX = value;
    }

    public void OnManageCameraSmoothZ(bool value)
    {
        smoothZ = value;
    }

    /// <summary>
    /// Puts the camera at once onto its place within the current x limits.
    /// </summary>
    public void OnForceCameraX()
    {
        Transform player = OnGetPlayer();
        if (player != null)
        {
            Vector3 pos = transform.position;
            pos.x = OnGetTarget(player).x + shakeOffset.x;
            transform.position = pos;
        }
    }

    public void OnForceCameraZ()
    {
        Transform player = OnGetPlayer();
        if (player != null)
        {
            Vector3 pos = transform.position;
            pos.z = OnGetTarget(player).z + shakeOffset.z;
            transform.position = pos;
        }
    }

    /// <summary>
    /// Shifts the followed point by x and z; (0, 0) takes the shift away.
    /// </summary>
    public void OnAddCameraOffset(float x, float z)
    {
        extraOffset = new Vector3(x, 0f, z);
    }

    /// <summary>
    /// Shakes the camera by up to strength for time seconds, after delay seconds.
    /// </summary>
    public void OnShakeCamera(float strength, float time, float delay = 0f)
    {
        shakeStrength = strength;
        shakeTime = time;
        shakeDelay = delay;
    }
}
