/*
 * Common base for tutorial button prompts, holding inspector fields and virtual setters that do
 * nothing here and that the 2D and 3D versions override. By default it reports a width of 64 and
 * no icon.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TutorialActionButtonBase:MonoBehaviour
{
    public ButtonVisualBack visual;
    [Header("Global")]
    public ParticleSystem completeParticle;
    [Space(4)]
    public Vector2 rotateLimit = Vector2.zero;
    
    public virtual void OnSetText(string value, Color color = default(Color), Vector2 offest = default){}
    public virtual void OnSetIcon(Sprite value){}
    public virtual Sprite OnGetIcon(){return null;}
    public virtual void OnSetForegroundColor(Color value){}
    public virtual void OnSetForeground(bool value){}
    public virtual float OnCalculateWidth(){return 64;}
}
