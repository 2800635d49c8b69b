/*
 * Reacts to this object's joint breaking by playing a particle effect, detaching the linked cable
 * and playing an unplug sound. It then adds a new ConfigurableJoint to connectRigidBody with every
 * axis limited, so the object stays loosely tethered.
 */
using UnityEngine;

public class CableBreakCall : MonoBehaviour
{
    public ParticleSystem breakParticle = null;

    public Cable attachedCable = null;
    public AudioClip unplugSound;
    public Rigidbody connectRigidBody = null;

    void OnJointBreak(float breakForce)
    {
        if (Debug.isDebugBuild)
            Debug.Log("A joint has just been broken!, force: " + breakForce);

        if(breakParticle != null)
            breakParticle.Play();

        if (attachedCable != null)
            attachedCable.OnDeatach();

        if (unplugSound != null)
        {
            AudioManager.instance.OnPlaySound(unplugSound, Vector2.one, -1);
        }

        ConfigurableJoint newJoint = gameObject.AddComponent<ConfigurableJoint>();

        newJoint.autoConfigureConnectedAnchor = false;
        newJoint.connectedBody = connectRigidBody;
        // With the anchor set manually, zero is the connected body's own origin.
        newJoint.connectedAnchor = new Vector3(0f, 0f, 0f);
        newJoint.xMotion = ConfigurableJointMotion.Limited;
        newJoint.yMotion = ConfigurableJointMotion.Limited;
        newJoint.zMotion = ConfigurableJointMotion.Limited;

        newJoint.angularXMotion = ConfigurableJointMotion.Limited;
        newJoint.angularYMotion = ConfigurableJointMotion.Limited;
        newJoint.angularZMotion = ConfigurableJointMotion.Limited;
        // linearLimit is a struct, so a copy is edited and written back; changing it in place
        // would have no effect.
        var linearLimit = newJoint.linearLimit;
        linearLimit.limit = 0.3f;
        
        newJoint.linearLimit = linearLimit;


    }
}
