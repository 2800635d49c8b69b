/*
 * Fades one material of this object's mesh, or of a child's mesh if it has none, to a colour
 * chosen by index over one second.
 */
using System.Collections.Generic;
using UnityEngine;

public class MaterialColorChange : MonoBehaviour
{
    [SerializeField]
    private List<Color> listOfColors = new List<Color>();

    private Material materialColor;
    [SerializeField]
    private int materialIndex = 0;

    private void Awake()
    {
        MeshRenderer meshRender = GetComponent<MeshRenderer>();

        if (meshRender == null)
        {
            meshRender = GetComponentInChildren<MeshRenderer>();
        }

        if (meshRender == null)
        {
            Debug.LogError("Did not find Material!");
            return;
        }

        // Renderer.materials returns per-renderer instances, so the fade leaves other objects
        // using the same material unchanged.
        materialColor = meshRender.materials[materialIndex];
    }

    public void OnChangeColor(int index)
    {
        if (materialColor == null)
        {
            return;
        }

        // Cancelling first lets a new fade start from the current mid-fade colour.
        LeanTween.cancel(gameObject);
        Color before = materialColor.color;

        LeanTween.value(gameObject, (Color value) =>
        {
            materialColor.color = value;
        }, before, listOfColors[index], 1.0f);
    }
}
