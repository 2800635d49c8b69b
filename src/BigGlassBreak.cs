using UnityEngine;

/// <summary>
/// A big pane of glass (the ice around level 4's robot) that breaks once: the whole pane goes, its
/// loose pieces and the particles come in and the break sound plays.
/// </summary>
public class BigGlassBreak : MonoBehaviour
{
    [SerializeField] private GameObject glassWhole;
    [SerializeField] private GameObject glassPieces;
    [SerializeField] private ParticleSystem particleBreak;
    [SerializeField] private AudioSource audioBreak;

    private bool isBroken;

    public void OnBreakGlass()
    {
        if (isBroken) { return; } isBroken = true;
        glassWhole.SetActive(false);
        glassPieces.SetActive(true);
        if (particleBreak != null) { particleBreak.Play(); }
        if (audioBreak != null) { audioBreak.Play(); }
    }
}
