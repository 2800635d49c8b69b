/*
 * Reusable MonoBehaviour components that turn Unity physics and input events into UnityEvents
 * wired in the inspector. Most of the collision and trigger components filter the other object by
 * tag, object identity, impact speed or rigidbody. They then invoke their events and can release
 * listed kinematic rigidbodies through the shared AdvancedFeatures list or remove themselves.
 * CFade eases a shared material's metallic, glossiness and alpha toward zero or back to set values
 * each frame, and GameButton reacts to interaction with a tween, a texture-offset swap and sound.
 * TutorialActionButton picks an input prompt visual for the current controller, animates it in,
 * and hides it once its owner's per-frame OnUpdate sees the action done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using System.Security.Cryptography;
using UnityEngine.Events;
using UnityEngine.UI;
using Rewired;
#region collider
/// <summary>
/// Fires its events on a physics collision that passes the tag filter and the speed test; after one
/// accepted hit it can remove itself, so later hits fire nothing.
/// </summary>
public class CCollider : MonoBehaviour
{
    [SerializeField]
    bool canDestroyOnCollide;
    /// <summary>
    /// Tags are matched exactly against the other object's tag, and a match drops the collision
    /// before any speed test.
    /// </summary>
    [Header("Ignore Tags")]
    [SerializeField]
    List<string> ignoreTagList = new List<string>();
    [Space(3)]
    public UnityEvent onCallback;
    /// <summary>
    /// Receives this component's GameObject and the signed relative velocity on the first counted
    /// axis, checked in X, Y, Z order.
    /// </summary>
    public FloatObjectEvent onCallbackFloat;
    [Space(5)]
    public bool ShowAdvanced;
    /// <summary>
    /// Rigidbodies switched to non-kinematic after an accepted hit, but only while ShowAdvanced is
    /// on.
    /// </summary>
    [ConditionalHide("ShowAdvanced", true)]
    public CFunctions.AdvancedFeatures features = new CFunctions.AdvancedFeatures();    
    /// <summary>
    /// Zero or less turns off the threshold and uses the default motion check; above zero its
    /// meaning depends on which axes are counted.
    /// </summary>
    [ConditionalHide("ShowAdvanced", true)]
    public float impactForceReq;
    [Space(5)]
    [ConditionalHide("ShowAdvanced", true)]
    public bool countImpactX = true;
    [ConditionalHide("ShowAdvanced", true)]
    public bool countImpactY = true;
    [ConditionalHide("ShowAdvanced", true)]
    public bool countImpactZ = true;
    void OnCollisionEnter(Collision collision)
    {
        // Ignore specific objects and tags
        if (collision.gameObject != null && ignoreTagList.Contains(collision.gameObject.tag)) { return; }
        // Check if collider "impacted" hard enough
        if (impactForceReq > 0)
        {
            // With all axes counted the threshold is compared to the squared speed, so a value of
            // 4 needs a relative speed of at least 2 units per second.
            if (countImpactX && countImpactY && countImpactZ)
            {
                // Base on squared velocity length
                if (collision.relativeVelocity.sqrMagnitude < impactForceReq) { return; }
            } else
            {
                // With some axes switched off, each counted axis is tested on the size of its
                // velocity component, from either side, and every counted axis must reach the
                // threshold. A component of -3 passes a threshold of 2.
                if (countImpactX && Mathf.Abs(collision.relativeVelocity.x) < impactForceReq) { return; }
                if (countImpactY && Mathf.Abs(collision.relativeVelocity.y) < impactForceReq) { return; }
                if (countImpactZ && Mathf.Abs(collision.relativeVelocity.z) < impactForceReq) { return; }
            }
        }
        else
        {
            // Chech if collision objects is a player
            if (collision.gameObject != null && collision.gameObject.tag.Contains("Player")) { } else {
                // Check if colliding object has any velocity
                if (collision.relativeVelocity.sqrMagnitude < .1f) { return; }
            }
        }

        // Reached when the threshold passed. With no threshold, it is reached when the other
        // object's tag contains Player as a substring, so PlayerHand counts too, or when the
        // squared relative speed is at least 0.1, about 0.32 units per second.
        if (onCallback != null) {
            onCallback.Invoke();
        }
        if (onCallbackFloat != null) {
            // Only the first counted axis is reported, with its sign kept, so a hit at x = -3
            // sends -3 when X is counted.
            if (countImpactX) {
                onCallbackFloat.Invoke(gameObject, collision.relativeVelocity.x);
            } else if (countImpactY) {
                onCallbackFloat.Invoke(gameObject, collision.relativeVelocity.y);
            } else if (countImpactZ) {
                onCallbackFloat.Invoke(gameObject, collision.relativeVelocity.z);
            }
        }
        if (canDestroyOnCollide) {
            // Removes only this component, not the GameObject; Unity defers the removal to the end
            // of the frame, so the kinematic release below still runs for this hit.
            Destroy(this);
        }
        if (ShowAdvanced && features.kinematicObjects.Count > 0) {
            foreach (var item in features.kinematicObjects)
            {
                // Null entries are skipped, so a list holding destroyed bodies still releases the
                // rest.
                if (item != null) { item.isKinematic = false; }
            }
        }
    }
}
/// <summary>
/// Serializable so the inspector can bind handlers that take the sending object and a float.
/// </summary>
[System.Serializable]
public class FloatObjectEvent : UnityEvent<GameObject, float>
{

}
/// <summary>
/// Passes every collision on unfiltered, giving listeners the full Collision data.
/// </summary>
public class CColliderSimple : MonoBehaviour
{
    public CollisionEvent onCallbackEvent;    
    void OnCollisionEnter(Collision collision)
    {        
        if (onCallbackEvent != null) {
            onCallbackEvent.Invoke(collision);
        }
    }
}
#endregion
/// <summary>
/// Fades a mesh's material toward zero metallic, glossiness and alpha, or back to the inspector
/// values, at one unit per second per property. The fade is driven by flags set from OnFadeOut and
/// OnFadeIn.
/// </summary>
public class CFade : MonoBehaviour
{
    [Header("Fade Object")]
    public GameObject fadeObject;
    /// <summary>
    /// Target values restored by a fade in and written into the material in Awake.
    /// </summary>
    public float mat_metallic;
    public float mat_smooth;
    public float mat_alpha;

    /// <summary>
    /// Taken from sharedMaterial, so every renderer using that material fades together.
    /// </summary>
    Material fadeMat;
    bool fadeOut;
    bool fadeIn;
    /// <summary>
    /// Working copies of the material values; the fade edits these and writes them back every
    /// frame.
    /// </summary>
    Color cm_color = Color.white;
    float cm_mettalic;
    float cm_smooth;    
    float cm_alpha;

    void Awake()
    {
        // fadeObject must carry a MeshRenderer here; the start values are pushed into the material
        // at once so the first frame matches the inspector.
        fadeMat = fadeObject.GetComponent<MeshRenderer>().sharedMaterial;
        // RGB stays white at start; only alpha comes from mat_alpha.
        cm_color.a = mat_alpha;
        fadeMat.SetColor("_Color", cm_color);
        fadeMat.SetFloat("_Metallic", mat_metallic);
        fadeMat.SetFloat("_Glossiness", mat_smooth);
        cm_mettalic = mat_metallic;
        cm_smooth = mat_smooth;
        cm_alpha = mat_alpha;
    }
    // Update is called once per frame
    void Update()
    {
        // Each property falls by deltaTime per frame on its own, so from metallic 0.3 and alpha 1
        // the metallic is done after 0.3 s and the alpha after 1 s.
        if (fadeOut)
        {
            if (cm_mettalic > 0)
            {
                cm_mettalic -= Time.deltaTime;                
                // Clamping to exactly zero lets the finish check below use equality.
                if (cm_mettalic <= 0) {
                    cm_mettalic = 0;
                }
                fadeMat.SetFloat("_Metallic", cm_mettalic);                
            }
            if (cm_smooth > 0)
            {
                cm_smooth -= Time.deltaTime;
                if (cm_smooth <= 0)
                {
                    cm_smooth = 0;
                }
                fadeMat.SetFloat("_Glossiness", cm_smooth);
            }
            if (cm_alpha > 0)
            {
                cm_alpha -= Time.deltaTime;
                if (cm_alpha <= 0)
                {
                    cm_alpha = 0;
                }
                cm_color.a = cm_alpha;
                fadeMat.SetColor("_Color", cm_color);
            }
            // The fade ends only when all three properties have reached zero.
            if (cm_smooth == 0 && cm_alpha == 0 && cm_mettalic == 0)
            {
                fadeOut = false;
            }
        } else if (fadeIn)
        {
            // Fade in starts from wherever the working values are, so reversing a half-done fade
            // out continues from there.
            if (cm_mettalic < mat_metallic)
            {
                cm_mettalic += Time.deltaTime;
                // Snapping to the exact target lets the equality test below end the fade.
                if (cm_mettalic >= mat_metallic)
                {
                    cm_mettalic = mat_metallic;
                }
                fadeMat.SetFloat("_Metallic", cm_mettalic);
            }
            if (cm_smooth < mat_smooth)
            {
                cm_smooth += Time.deltaTime;
                if (cm_smooth >= mat_smooth)
                {
                    cm_smooth = mat_smooth;
                }
                fadeMat.SetFloat("_Glossiness", cm_smooth);
            }
            if (cm_alpha < mat_alpha)
            {
                cm_alpha += Time.deltaTime;
                if (cm_alpha >= mat_alpha)
                {
                    cm_alpha = mat_alpha;
                }
                cm_color.a = cm_alpha;
                fadeMat.SetColor("_Color", cm_color);
            }
            if (cm_smooth == mat_smooth && cm_alpha == mat_alpha && cm_mettalic == mat_metallic)
            {
                fadeIn = false;
            }
        }
    }

    /// <summary>
    /// Make object slowly transparent, also change metal and smooth of target object
    /// </summary>
    public void OnFadeOut()
    {
        // Clearing fadeIn makes this override any running fade in.
        fadeOut = true;
        fadeIn = false;
        // Reads the live material, so the fade starts from its current look, including a color
        // other than white.
        cm_color = fadeMat.GetColor("_Color");
        cm_mettalic = fadeMat.GetFloat("_Metallic");
        cm_smooth = fadeMat.GetFloat("_Glossiness");
        cm_alpha = cm_color.a;
    }

    /// <summary>
    /// Make object appear, defined set metal, smooth and alpha of fade material
    /// </summary>
    public void OnFadeIn()
    {
        // No values are read here; the fade climbs from the current working copies toward the
        // inspector targets.
        fadeOut = false;
        fadeIn = true;
    }
}
/// <summary>
/// Reports true when a listed object's collider enters this trigger and false when it leaves;
/// objects not in interactObjects are ignored.
/// </summary>
public class CFlag : MonoBehaviour
{
    [System.Serializable]
    public class BoolEvent : UnityEvent<bool> { }

    /// <summary>
    /// Matched against the GameObject that owns the entering collider, so a child collider's object
    /// must be listed itself.
    /// </summary>
    public List<GameObject> interactObjects = new List<GameObject>();
    public BoolEvent callback;
    void OnTriggerEnter(Collider other)
    {
        // Emmit event
        if (interactObjects.Contains(other.gameObject) && callback != null)
        {
            callback.Invoke(true);
        }
    }
    void OnTriggerExit(Collider other)
    {
        // Emmit event
        if (interactObjects.Contains(other.gameObject) && callback != null)
        {
            callback.Invoke(false);
        }
    }
}
/// <summary>
/// Holds types shared by the collider and trigger components.
/// </summary>
public class CFunctions
{
    [Serializable]
    public class AdvancedFeatures
    {
        /// <summary>
        /// Bodies that CCollider and CTrigger set to non-kinematic after a hit, letting them fall
        /// or be pushed.
        /// </summary>
        public List<Rigidbody> kinematicObjects = new List<Rigidbody>();

    }
}
#region trigger
/// <summary>
/// Trigger that drops ignored objects and tags on enter and then needs a match in its lists unless
/// trigerOnAny is set. On exit it applies its own filter before firing the exit events.
/// </summary>
public class CTrigger : MonoBehaviour
{
    /// <summary>
    /// When true, any entering collider that passed the ignore lists fires the events, matched or
    /// not.
    /// </summary>
    public bool trigerOnAny;
    [Header("Collides with specific TAGS")]
    public List<string> collideWithTags = new List<string>();
    [Header("Collides with specific OBJECTS")]
    public List<GameObject> collideWithGameObjects = new List<GameObject>();
    [Header("Positive GameObjects")]
    public bool acceptOnlyPositive;
    public List<GameObject> positiveObjects = new List<GameObject>();
    [Header("Ingore GameObjects")]
    public List<GameObject> ignoreObjects = new List<GameObject>();
    [Header("Ignore Tags")]
    public List<string> ignoreTags = new List<string>();

    [Space(3)]
    public UnityEvent onCallback;
    public GameObjectEvent onCallbackObj;
    [Space(5)]
    [SerializeField] UnityEvent onCallbackExit;
    [SerializeField] GameObjectEvent onCallbackExitObj;    
    [Space(5)]
    public bool ShowAdvanced;    
    [ConditionalHide("ShowAdvanced", true)]
    public CFunctions.AdvancedFeatures features = new CFunctions.AdvancedFeatures();
    /// <summary>
    /// On by default, so an accepted enter removes the whole GameObject.
    /// </summary>
    public bool canDestroyOnTrigger = true;
    void OnTriggerEnter(Collider other)
    {
        // Ignore by objet or tag            
        if (ignoreObjects.IndexOf(other.gameObject) != -1) { return; }
        // The tag filter is checked on enter only; OnTriggerExit consults ignoreObjects but not
        // ignoreTags.
        if (ignoreTags.Contains(other.tag)) { return; }
        bool didTriggerEnter = false;
        if (acceptOnlyPositive)
        {
            if (positiveObjects.IndexOf(other.gameObject) != -1){ didTriggerEnter = true; }
        } else {            
            // Either a tag match or an object match is enough to accept.
            if (collideWithTags.IndexOf(other.tag) != -1) { didTriggerEnter = true; }
            if (collideWithGameObjects.IndexOf(other.gameObject) != -1) { didTriggerEnter = true; }            
        }
        if (!didTriggerEnter && !trigerOnAny) { return; }
        if (ShowAdvanced && features.kinematicObjects.Count > 0)
        {
            foreach (var item in features.kinematicObjects)
            {                
                item.isKinematic = false;
            }
        }
        if (onCallback != null) { onCallback.Invoke(); }
        if (onCallbackObj != null) { onCallbackObj.Invoke(other.gameObject); }        
        if (canDestroyOnTrigger)
        {
            // Disabling the collider stops new contacts at once, while Destroy is deferred to the
            // end of the frame.
            GetComponent<Collider>().enabled = false;
            Destroy(gameObject);
        }
    }    
    void OnTriggerExit(Collider other)
    {
        // Check if should be ignored
        if (ignoreObjects.IndexOf(other.gameObject) != -1) { return; }
        // Exit starts as accepted and each non-empty list can reject it, so an empty list means no
        // restriction; trigerOnAny plays no part here.
        bool didTriggerbyTagOrObject = true;
        // Filter what can callback -- base on optins
        if (acceptOnlyPositive)
        {
            if (positiveObjects.Count > 0 && positiveObjects.IndexOf(other.gameObject) == -1) { didTriggerbyTagOrObject = false; }
        }
        else
        {
            if (collideWithTags.Count > 0 && collideWithTags.IndexOf(other.tag) == -1) { didTriggerbyTagOrObject = false; }
            // When both lists have entries, the leaving object must match both the tag list and
            // the object list, while on enter one match is enough. Example: tags [Ball] with
            // objects [A] fires on exit only for A when it is tagged Ball.
            if (collideWithGameObjects.Count > 0 && collideWithGameObjects.IndexOf(other.gameObject) == -1) { didTriggerbyTagOrObject = false; }
        }

        if (!didTriggerbyTagOrObject)
        {
            return;
        }
        if (onCallbackExit != null) { onCallbackExit.Invoke(); }
        if (onCallbackExitObj != null) { onCallbackExitObj.Invoke(other.gameObject); }
    }
}
#region trigger with event data
/// <summary>
/// Carries the other collider and the CTriggerSimple that saw it, so one handler can serve several
/// triggers.
/// </summary>
[System.Serializable]
public class ColliderEvent : UnityEvent<Collider, CTriggerSimple> { }
/// <summary>
/// Imlementation of simple unity trigger component
/// </summary>
public class CTriggerSimple : MonoBehaviour
{
    [SerializeField]
    ColliderEvent onCallbackObj;
    [SerializeField]
    ColliderEvent onCallbackExitObj;    
    void OnTriggerEnter(Collider other)
    {
        // No filtering: every enter and exit is forwarded.
        if (onCallbackObj != null) { onCallbackObj.Invoke(other, this); }
    }
    void OnTriggerExit(Collider other)
    {
        if (onCallbackExitObj != null) { onCallbackExitObj.Invoke(other, this); }
    }    
}
#endregion
#endregion
#region trigger_object
/// <summary>
/// Advanced Trigger with early filter tags and gameObjects
/// </summary>
public class CTriggerSpec : MonoBehaviour
{
    /// <summary>
    /// When not empty, the tag must be in this list; tags come from the rigidbody's object unless
    /// ignoreHasRigidbody is set.
    /// </summary>
    [SerializeField]
    List<string> acceptOnlyTags = new List<string>();
    [SerializeField]
    List<string> ignoreTags = new List<string>();
    /// <summary>
    /// Also filled at start by ignoreAwakeObjects; entries stay for the life of the component.
    /// </summary>
    [SerializeField]
    List<GameObject> ignoreGameObjects = new List<GameObject>();
    [SerializeField]
    GameObjectEvent onCallbackObj;
    [SerializeField]
    GameObjectEvent onCallbackExitObj;
    [Space(5)]
    [SerializeField]
    UnityEvent onCallback;
    [SerializeField]
    UnityEvent onCallbackExit;
    [Space(5)]
    [SerializeField]
    bool ignoreAwakeObjects;
    [SerializeField]
    bool ignoreIsTrigger;
    /// <summary>
    /// When false, colliders without an attached Rigidbody are dropped, and identity and tags come
    /// from the rigidbody's GameObject; when true, the collider's own GameObject is used.
    /// </summary>
    [SerializeField]
    bool ignoreHasRigidbody;
    void OnTriggerEnter(Collider other)
    {
        // Enter and exit run through the same filter, differing only in which events fire.
        OnManageTrigger(other, true);    
    }
    void OnTriggerExit(Collider other)
    {
        OnManageTrigger(other, false);
    }
    void Start()
    {
        if (ignoreAwakeObjects)
        {
            // Only started when needed; otherwise the flag is already false.
            StartCoroutine(OnIgnoreAwake());
        }
    }
    IEnumerator OnIgnoreAwake()
    {
        // Waiting for the end of the frame keeps the flag up through the first frame, covering
        // contacts reported before then.
        yield return new WaitForEndOfFrame();
        ignoreAwakeObjects = false;
    }
    void OnManageTrigger(Collider other, bool enter)
    {
        // Check if there is any hope on being interacted
        if (!ignoreHasRigidbody && other.attachedRigidbody == null)
        {
            // A rigidbody is needed here because the checks below read other.attachedRigidbody.
            return;
        }
        // Other trigger volumes are dropped unless ignoreIsTrigger is set.
        if (!ignoreIsTrigger && other.isTrigger) {
            return;
        }
        // Ignore awake objects, maybe wish to ignore objects that are inside the mesh before the game launches
        if (ignoreAwakeObjects)
        {
            // Until the flag is cleared, every object touching the trigger is added to
            // ignoreGameObjects for good, and no callbacks fire. It is stored as the object the
            // filter below checks.
            GameObject awakeObject = ignoreHasRigidbody ? other.gameObject : other.attachedRigidbody.gameObject;
            if (!ignoreGameObjects.Contains(awakeObject))
            {
                ignoreGameObjects.Add(awakeObject);
            }
            return;
        }
        // Filters combine as AND: the object must pass the accept list and avoid both ignore
        // lists; a failure only blocks the callbacks.
        bool acceptMngr = true;
        // Accept only specific objects
        if (acceptOnlyTags.Count > 0)
        {
            if (!acceptOnlyTags.Contains(ignoreHasRigidbody ? other.tag : other.attachedRigidbody.gameObject.tag))
            {
                acceptMngr = false;
            }
        }
        // Filter tags
        if (ignoreTags.Count > 0)
        {
            if (ignoreTags.Contains(ignoreHasRigidbody ? other.tag : other.attachedRigidbody.gameObject.tag))
            {
                acceptMngr = false;
            }
        }
        // Filter objects
        if (ignoreGameObjects.Count > 0)
        {
            if (ignoreGameObjects.Contains(ignoreHasRigidbody ? other.gameObject : other.attachedRigidbody.gameObject))
            {
                acceptMngr = false;
            }
        }
        if (acceptMngr)
        {
            if (enter)
            {
                if (onCallbackObj != null)
                {
                    // The reported object is the one used for filtering, by default the GameObject
                    // holding the Rigidbody, so several child colliders of one body report the
                    // same object.
                    onCallbackObj.Invoke(ignoreHasRigidbody ? other.gameObject : other.attachedRigidbody.gameObject);
                }
                if (onCallback != null)
                {
                    onCallback.Invoke();
                }
            }
            else
            {
                if (onCallbackExitObj != null)
                {
                    onCallbackExitObj.Invoke(ignoreHasRigidbody ? other.gameObject : other.attachedRigidbody.gameObject);
                }
                if (onCallbackExit != null)
                {
                    onCallbackExit.Invoke();
                }
            }
        }
    }
}
#endregion
/// <summary>
/// Interactable built on ItemBase that adds an optional press animation, a one-time texture swap
/// and sound around its onCallback and onCallbackHold events.
/// </summary>
public class GameButton : ItemBase
{
    [Header("Button Animation")]
    public bool EnableAnimation;    
    [ConditionalHide("EnableAnimation", true)]
    public GameObject buttonObj;
    [ConditionalHide("EnableAnimation", true)]
    public Vector3 startPosition = Vector3.zero;
    [ConditionalHide("EnableAnimation", true)]
    public Vector3 finishPosition = Vector3.zero;
    [ConditionalHide("EnableAnimation", true)]
    public Vector3 startRotation = Vector3.zero;
    [ConditionalHide("EnableAnimation", true)]
    public Vector3 finishRotation = Vector3.zero;
    [ConditionalHide("EnableAnimation", true)]
    public float rotateAnimTime = .3f;
    [ConditionalHide("EnableAnimation", true)]
    public bool oneTimeActivate;
    /// <summary>
    /// Guards the animation so presses during a running cycle do not start another one.
    /// </summary>
    bool buttonActive;
    [Header("Button Material")]
    public bool EnableMaterial;
    [ConditionalHide("EnableMaterial", true)]
    public GameObject buttonMatObj;
    /// <summary>
    /// Index into the renderer's sharedMaterials, so the texture swap shows on every object using
    /// that material.
    /// </summary>
    [ConditionalHide("EnableMaterial", true)]
    public int materialIndex;
    Material buttonMat;
    /// <summary>
    /// Set on the first Interact and never cleared, so the texture swap happens once.
    /// </summary>
    bool buttonCompleted;
    [Header("Button Sound")]
    public bool EnableSound;
    [ConditionalHide("EnableSound", true)]
    public AudioClip buttonAudioClip;
    public AudioSource buttonAudio;
    /// <summary>
    /// Limits hold audio to one play per hold; StopInteract resets it.
    /// </summary>
    bool didPlayHoldAudio;

    [Header("What should happen on activation")]
    public UnityEvent onCallback;
    [Space(5)]
    public UnityEvent onCallbackHold;
    void Awake()
    {
        if (EnableMaterial && buttonMatObj != null)
        {
            // The offset is reset to zero so the button starts on the first half of its texture;
            // materialIndex must be within the sharedMaterials array.
            buttonMat = buttonMatObj.GetComponent<MeshRenderer>().sharedMaterials[materialIndex];
            buttonMat.SetTextureOffset("_MainTex", Vector2.zero);
        }
    }
    public override void InteractHold()
    {
        base.InteractHold();
        // The hold event fires on every InteractHold call, while the sound below plays once per
        // hold.
        if (onCallbackHold != null) { onCallbackHold.Invoke(); }
        // also sound
        if (EnableSound)
        {
            if (!didPlayHoldAudio)
            {
                didPlayHoldAudio = true;
                if (buttonAudioClip != null)
                {
                    // buttonAudio must be assigned when EnableSound is set; without a clip, the
                    // source plays whatever clip it already has.
                    buttonAudio.clip = buttonAudioClip;
                }
                buttonAudio.Play();
            }
        }
    }
    public override void StopInteract()
    {
        base.StopInteract();
        didPlayHoldAudio = false;
    }
    /// <summary>
    /// Callback for Button Activation
    /// </summary>
    public override void Interact()
    {
        base.Interact();
        // The activation event fires on every call, even while the animation is still running.
        if (onCallback != null) { onCallback.Invoke(); }
        // If has animation, show
        if (EnableAnimation)
        {            
            if (!buttonActive)
            {
                buttonActive = true;
                StartCoroutine(OnDoButtonAnim());
            }
        }
        // If has material flip edge on second half
        if (EnableMaterial)
        {
            // Enable effect
            if (!buttonCompleted)
            {
                buttonCompleted = true;
                // An x offset of 0.5 shifts the texture by half its width, showing the second
                // half.
                buttonMat.SetTextureOffset("_MainTex", new Vector2(.5f, 0));
            }
        }
        // If has sound, play it
        if (EnableSound)
        {            
            if (buttonAudioClip != null)
            {
                buttonAudio.clip = buttonAudioClip;
            }
            // Skipping Play while audio is playing stops rapid presses from restarting the sound.
            if (!buttonAudio.isPlaying)
            {
                buttonAudio.Play();
            }
        }
    }
    // Macro to do decent button behaviour
    IEnumerator OnDoButtonAnim()
    {
        // Tweens run only where start and finish differ; the move begins from the object's current
        // local position, while the rotation tween starts from startRotation.
        if (finishPosition != startPosition)
        {
            LeanTween.moveLocal(buttonObj, finishPosition, .3f).setEase(LeanTweenType.easeOutSine);
        }
        if (finishRotation != startRotation)
        {            
            LeanTween.value(buttonObj, (Vector3 value) =>
            {
                buttonObj.transform.localEulerAngles = value;
            }, startRotation, finishRotation, rotateAnimTime).setEase(LeanTweenType.easeOutSine);                        
        }
        // Wait until we cant press it
        yield return new WaitForSeconds(1f);
        // After the one-second hold the cycle ends here for a one-time button.
        if (oneTimeActivate) {        
            yield break;
        }
        if (finishPosition != startPosition)
        {
            // easeOutBack overshoots slightly on the way back.
            LeanTween.moveLocal(buttonObj, startPosition, .3f).setEase(LeanTweenType.easeOutBack);
        }
        // Wait a little
        yield return new WaitForSeconds(.4f);
        // A full cycle lasts about 1.4 seconds before the button can animate again.
        buttonActive = false;
    }
}
[System.Serializable]
public class IntValueEvent : UnityEvent<int> { }
/// <summary>
/// On-screen prompt for one input action; its owner must call OnUpdate each frame, since it has no
/// Update of its own.
/// </summary>
public class TutorialActionButton : MonoBehaviour
{
    /// <summary>
    /// One template per ButtonVisualBack; OnSetVisualType shows the matching one and hides the
    /// rest.
    /// </summary>
    [SerializeField]
    List<TutorialActionButtonBase> listOfButtons = new List<TutorialActionButtonBase>();
    [SerializeField]
    bool canRemoveByInput;         
    TutorialActionButtonBase activeButton;
    [SerializeField]
    KeyFunction actionAssigned = KeyFunction.Null;
    /// <summary>
    /// Zero means a button press. A signed value means a movement axis pushed at least that far in
    /// that direction; for example, -0.5 needs the input at -0.5 or lower.
    /// </summary>
    [SerializeField]
    float actionAxisValue;
    [Space(5)]
    [SerializeField]
    GameObject externalVisual;
    [SerializeField]
    TutorialActionHint hintHolder;
    [Space(5)]
    [SerializeField]
    LayoutElement layoutElement;

    public KeyFunction assignedKeyFunction {
        get { return actionAssigned; }
    }

    // Info and states
    [Header("Info")]
    [ReadOnly]
    public bool forceRemove;
    [ReadOnly]
    public float customTimerSpeed;    
    [ReadOnly]
    public bool isCompleted;
    /// <summary>
    /// Becomes true when the scale-up tween ends and false shortly after completion.
    /// </summary>
    [ReadOnly]
    public bool isActive;

    Quaternion rotateQuat;
    Vector3 rotateVec;

    // Custom animation timer
    float customTimer;
    public void OnSetStartState()
    {
        // Hidden state ready for OnScaleUp: zero scale and world Y of 0.
        transform.localScale = Vector3.zero;
        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
        if (externalVisual != null) {
            externalVisual.transform.localScale = Vector3.zero; 
        }
    }    
    public void OnInitDynamic(string txtHint, KeyFunction actionID, bool scaleUp = true)
    {
        // Resets completion state so a reused prompt can be shown again for a new action.
        canRemoveByInput = true; forceRemove = isCompleted = false;
        if (hintHolder != null) {
            hintHolder.OnSetHint(txtHint);
        }
        actionAssigned = actionID;
        OnInitButton(0, scaleUp);
    }
    public void OnInitButton(float delayForShow = 0, bool scaleUp = true)
    {
        // 0 maps to Full, a negative value to Negative and a positive one to Positive, so -0.5
        // asks for the binding on the negative side.
        AxisRange axisLimit = actionAxisValue == 0 ? AxisRange.Full : actionAxisValue < 0 ? AxisRange.Negative : AxisRange.Positive;
        int visualInputID = InputController.OnGetInputAssignedID(actionAssigned, axisLimit);
        ControllerDataMap mapVisual = InputController.OnGetControllerButtonVisual(InputController.OnGetControllerName(), visualInputID);
        // With no controller map the default visual type is chosen and the keyboard branch fills
        // in the text, showing a question mark when the input id is -1.
        ButtonVisualBack visualType = mapVisual != null ? mapVisual.visualHolder : default(ButtonVisualBack);
        // Must run before the activeButton calls below, since it picks activeButton.
        OnSetVisualType(visualType);        
        if (mapVisual != null)
        {
            // A negative axis falls back to the positive icon when no negative icon exists.
            if (actionAxisValue < 0 && mapVisual.iconValueNegative == null)
            {
                activeButton.OnSetIcon(mapVisual.iconValuePositive);
            } else
            {
                activeButton.OnSetIcon(actionAxisValue < 0 ? mapVisual.iconValueNegative : mapVisual.iconValuePositive);
            }
            // Text is shown only when no icon was found; with an icon the text is cleared.
            if (activeButton.OnGetIcon() == null)
            {
                activeButton.OnSetForeground(true);
                activeButton.OnSetText(mapVisual.fontValue, mapVisual.fontColor, mapVisual.visualOffset);
            }
            else
            {
                activeButton.OnSetForeground(false);
                activeButton.OnSetText(string.Empty, new Color(), new Vector2());
            }
            if (layoutElement != null) {
                // Width is measured after icon and text are set, so the layout fits the final
                // content.
                layoutElement.minWidth = activeButton.OnCalculateWidth();
            }
        } else
        {
            // Fallback, no controller...use keyboard key
            activeButton.OnSetText(visualInputID == -1 ? "?" : InputController.OnGetKeyboardKeyAssigned(actionAssigned, axisLimit), Color.white, new Vector2());
            activeButton.OnSetForeground(true);
            activeButton.OnSetIcon(null);
            if (layoutElement != null)
            {
                layoutElement.minWidth = activeButton.OnCalculateWidth();
            }
        }
        if (scaleUp) {
            OnScaleUp(delayForShow);
        }
    }
    /// <summary>
    /// Scales the prompt and any external visual to full size and raises it to local Y 3.5, all
    /// after delayForShow seconds; isActive turns true when the scale tween completes.
    /// </summary>
    void OnScaleUp(float delayForShow)
    {
        // Scale up
        LeanTween.scale(gameObject, Vector3.one, .3f).setEase(LeanTweenType.easeOutBack).setDelay(delayForShow).setOnComplete(() => {
            isActive = true;
        });
        LeanTween.moveLocalY(gameObject, 3.5f, .3f).setEase(LeanTweenType.easeOutBack).setDelay(delayForShow);
        if (externalVisual != null)
        {
            LeanTween.scale(externalVisual, Vector3.one, .3f).setEase(LeanTweenType.easeOutBack).setDelay(delayForShow);
        }
    }
    public void OnSetVisualType(ButtonVisualBack buttonVisual)
    {        
        foreach (var item in listOfButtons)
        {
            // Every matching template is turned on, and if several match, the last becomes
            // activeButton; if none matches, activeButton keeps its previous value.
            if (item.visual == buttonVisual)
            {
                activeButton = item;
                item.gameObject.SetActive(true);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
    }
    void OnButtonCompleted() {
        isCompleted = true;
        // Cancelling first stops a scale-up still in progress from fighting the shrink.
        LeanTween.cancel(gameObject);
        LeanTween.scale(gameObject, Vector3.zero, .3f).setEase(LeanTweenType.easeInBack);
        // At 0.25 s, just before the 0.3 s shrink ends, the completion particle plays and isActive
        // clears.
        LeanTween.delayedCall(.25f, () => {
            if (activeButton != null) {
                if (activeButton.completeParticle) {
                    activeButton.completeParticle.Play();
                }
            }
            isActive = false;
        });
        if (externalVisual != null)
        {
            LeanTween.cancel(externalVisual);
            LeanTween.alpha(externalVisual, 0, .3f);
        }
        if (hintHolder != null) {
            hintHolder.OnPop();
        }
    }
    public void OnUpdate()
    {        
        // The timer keeps running after completion, so the wobble continues while the prompt
        // shrinks.
        customTimer += customTimerSpeed;
        if (canRemoveByInput)
        {
            // Input is read only while movement input is enabled, so a prompt cannot be cleared
            // while input is locked.
            if (GameLogic.IsMoveInputEnabled)
            {
                if (Mathf.Abs(actionAxisValue) > Mathf.Epsilon)
                {
                    // Reads the horizontal axis for MoveHorizontal and the other movement axis for
                    // any other action.
                    float inputValue = InputController.OnGetMovementValue(actionAssigned == KeyFunction.MoveHorizontal);
                    // && binds tighter than ||, so this reads as a positive target met or
                    // exceeded, or a negative target met or gone below: 0.5 passes at 0.7, and
                    // -0.5 passes at -0.6.
                    if (actionAxisValue > 0 && inputValue >= actionAxisValue || actionAxisValue < 0 && inputValue <= actionAxisValue)
                    {
                        canRemoveByInput = false;
                    }
                }
                else if (InputController.isButtonDown(actionAssigned))
                {
                    canRemoveByInput = false;
                }
            }
            // Clearing canRemoveByInput before completing means this block is skipped on later
            // calls, so completion runs once.
            if (!canRemoveByInput)
            {
                OnButtonCompleted();
            }
        }
        if (forceRemove)
        {
            // Cleared first so a forced removal completes only once.
            forceRemove = false;
            OnButtonCompleted();
        }
        if (activeButton != null)
        {            
            rotateQuat = activeButton.transform.localRotation;
            rotateVec = rotateQuat.eulerAngles;
            // PingPong moves 0 to 1 and back with a period of 2 timer units, and SmoothStep eases
            // that between rotateLimit.x and rotateLimit.y on Z. At a speed of 0.02 per call, one
            // sweep takes 50 calls.
            rotateVec.z = Mathf.SmoothStep(activeButton.rotateLimit.x, activeButton.rotateLimit.y, Mathf.PingPong(customTimer, 1f));
            rotateQuat.eulerAngles = rotateVec;
            activeButton.transform.localRotation = rotateQuat;
        }
    }
}
