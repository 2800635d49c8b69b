using UnityEngine;

public class DummyItem : MonoBehaviour
{
    private bool isDamaged;
    public ParticleSystem damagePuf;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Collisions with objects under the same parent are ignored.
        if (collision.transform.parent == transform.parent)
            return;

        if (!isDamaged)
        {
            isDamaged = true;
            if(damagePuf != null)
            {
                damagePuf.Play();
            }

            // The first outside hit hands the item over to physics. This needs a Rigidbody on the
            // same object.
            GetComponent<Rigidbody>().isKinematic = false;
        }
    }
}
