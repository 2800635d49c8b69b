/*
 * Logs each collision contact point, draws its normal as a white ray for two seconds, then logs
 * this object's position.
 */
using UnityEngine;

public class PickedObject : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        foreach (ContactPoint contact in collision.contacts)
        {
            Debug.Log("contact.point:" + contact.point);
            Debug.DrawRay(contact.point, contact.normal, Color.white, 2.0f);
        }

        Debug.Log("rBody.transform.position:" + transform.position);

    }


}
