/*
 * Cycles an LED material through a list of colours, picking a new random colour every 2 to 3
 * seconds and tweening to it over one second. ActiveConnection records which ChipConnection
 * currently holds this chip.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChipLED : MonoBehaviour
{
    [SerializeField] private List<Color> listOfColors = new List<Color>();
    [SerializeField] private int indexOfColorMat = 1;

    private Material materialLED;

    private int lastIndex = 0;
    private int currentIndex = 0;

    [ReadOnly]
    public ChipConnection activeConnection = null;

    private float timeColor = 0f;

    private void Awake()
    {
        // Reading materials gives this renderer its own material instances; indexOfColorMat
        // selects the slot to colour.
        materialLED = GetComponent<MeshRenderer>().materials[indexOfColorMat];
    }

    private void Update()
    {
        timeColor -= Time.deltaTime;

        if (timeColor <= 0f)
        {
            timeColor = Random.Range(2f, 3f);

            currentIndex = Random.Range(0, listOfColors.Count);
            if (lastIndex == currentIndex)
            {
                // A repeated pick steps to the next colour, wrapping to 0, so the same colour
                // never shows twice in a row.
                currentIndex += 1;
                if (currentIndex >= listOfColors.Count)
                {
                    currentIndex = 0;
                }
            }

            lastIndex = currentIndex;

            OnChangeColor(listOfColors[currentIndex]);
        }    
    }

    private void OnChangeColor(Color targetColor)
    {
        var startingColor = materialLED.color;
        // Each tween starts from the current colour, so a change mid-tween begins where the last
        // one reached.
        LeanTween.value(gameObject, value => { materialLED.color = value; }, startingColor, targetColor, 1.0f);
    }
}
