/*
 * A single pooled bubble that follows its assigned object at an offset every frame. It pops open
 * with a scale tween when assigned and collapses when cleared; a null follow target marks it as
 * free.
 */
using UnityEngine;

public class BubbleItem : MonoBehaviour
{
    [SerializeField] private       UnityEngine.UI.Image holderIcon;
    [SerializeField] RectTransform  holderBase;

    [Space]
    [SerializeField] ParticleSystem holderParticle;
    LTDescr particleRestartCall;
    
    GameObject followObject;
    Vector3 offsetToFollow = new Vector3(0, 0, 0);

    public bool isFollowing(GameObject targetObj){
        if(followObject == targetObj) return true;

        return false;
    }

    public bool isFree{
        get{
            if(followObject == null) return true;

            return false;
        }
    }

    public void OnAssign(GameObject target, Sprite icon, Vector3 offset)
    {
        followObject = target;
        offsetToFollow = offset;
        holderIcon.sprite = icon;

        LeanTween.cancel(holderBase);
        // Any running tween on the base is cancelled first; starting from zero height makes the
        // tween grow the base vertically from flat.
        holderBase.transform.localScale = new Vector3(1, 0, 1);
        LeanTween.scale(holderBase, new Vector3(1, 1, 1), 0.25f).setEase(LeanTweenType.easeOutBack);
    }

    void Update()
    {
        if(followObject != null) transform.position = followObject.transform.position + offsetToFollow;
    }

    public void OnClear()
    {
        followObject = null;

        holderParticle.Stop();
        // A pending restart is cancelled first, so repeated clears within 0.15 s schedule only one
        // particle restart.
        if(particleRestartCall != null){
            LeanTween.cancel(particleRestartCall.id);
            particleRestartCall = null;
        }
        particleRestartCall   =   LeanTween.delayedCall(0.15f, () =>{
            particleRestartCall = null;
            holderParticle.Play();
        });

        LeanTween.cancel(holderBase);
        // Collapses to zero width; Update no longer moves it, so it stays where it last followed.
        LeanTween.scale(holderBase, new Vector3(0, 1, 1), 0.25f).setEase(LeanTweenType.easeInBack);
    }
}
