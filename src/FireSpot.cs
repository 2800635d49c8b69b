/*
 * Animates a fire's base sprite by easing its scale and color toward random targets and picking
 * new targets each time one is reached. It starts the fire particles once, at initialization.
 */
using UnityEngine;

public class FireSpot : MonoBehaviour
{
    public ParticleSystem fireParticles;
    public Transform fireBase;
    public SpriteRenderer fireBaseSprite;
    private float currentProgres = 0;
    private Vector3 startScale = Vector3.zero;
    private Vector3 goalScale = Vector3.zero;

    private bool didInitFire = false;

    private Color32 StartColor;
    private Color32 GoalColor;

    public Gradient grad;
    // Start is called before the first frame update
    void Start()
    {
        OnInitFire();
    }

    // Update is called once per frame
    void Update()
    {
        if(didInitFire)
        {

            // Progress rises by 3 per second, so each target is reached in about a third of a
            // second.
            currentProgres = Mathf.MoveTowards(currentProgres, 1, Time.deltaTime*3);
            fireBase.localScale = Vector3.Lerp(startScale, goalScale, currentProgres);
            fireBaseSprite.color = Color32.Lerp(StartColor, GoalColor, currentProgres);
            if (currentProgres >= 1)
            {
                currentProgres = 0;
                // The reached target becomes the next start, so the motion stays continuous.
                startScale = goalScale;
                // Uniform x and y scale between 0.4 and 0.6, with z kept at 1.
                float size = Random.Range(0.4f, 0.6f);
                goalScale = new Vector3(size, size, 1f);

                StartColor = GoalColor;
                // The next color is a random point on the gradient.
                GoalColor = grad.Evaluate(Random.Range(0, 1f));
            }
        }
    }

    private void OnInitFire()
    {
        currentProgres = 0;
        // The first segment begins from the scale and color set in the scene.
        startScale = fireBase.localScale;

        float size = Random.Range(0.4f, 0.6f);
        goalScale = new Vector3(size, size, 1f);

        StartColor = fireBaseSprite.color;
        GoalColor = grad.Evaluate(Random.Range(0, 1f));
        didInitFire = true;
        fireParticles.Play();
    }
}
