/*
 * Sets up a chip puzzle and checks it on request. Awake gives each socket a different random chip
 * name and sets hint sprites to match. OnActivateTarget starts a coroutine that resets every
 * socket display, then checks each socket and fires callbackOnActivation only if all hold their
 * correct chip. isActivating stops a second run while one is in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ChipManager : MonoBehaviour
{
    [SerializeField] private List<ChipConnection> listOfChipHolders = new List<ChipConnection>();
    [SerializeField] private List<ChipLED> listOfChipItems = new List<ChipLED>();

    [Space]
    [SerializeField] private List<SpriteRenderer> listOfVisualSpriteRenders = new List<SpriteRenderer>();
    [SerializeField] private List<Sprite> listOfVisualSprites = new List<Sprite>();

    [Space]
    [SerializeField] private List<SpriteRenderer> listOfWallRenderSprites = new List<SpriteRenderer>();
    [SerializeField] private List<Sprite> listOfWallVisualSprites = new List<Sprite>();

    [SerializeField] private UnityEvent callbackOnActivation;

    private List<string> listOfChipRequest = new List<string>();

    private bool isActivating = false;

    private void Awake()
    {
        var nameIndex = 0;
        var visualIndex = 0;

        var itemNames = new List<string>();

        for (int i = 0; i < listOfChipItems.Count; i++)
        {
            itemNames.Add(listOfChipItems[i].name);
        }

        for (int i = 0; i < listOfChipHolders.Count; i++)
        {
            // Names are drawn without replacement, so every socket gets a different chip; there
            // must be at least as many chips as sockets.
            nameIndex = Random.Range(0, itemNames.Count);
            listOfChipHolders[i].OnSetAcceptValue(itemNames[nameIndex]);

            // Socket 1 gets no hint sprite, so visualIndex lags i and the hint renderer list needs
            // one entry fewer than the sockets.
            if(i != 1)
            {
                switch (itemNames[nameIndex])
                {
                    case "chipA": listOfVisualSpriteRenders[visualIndex].sprite = listOfVisualSprites[0]; break;
                    case "chipB": listOfVisualSpriteRenders[visualIndex].sprite = listOfVisualSprites[1]; break;
                    case "chipC": listOfVisualSpriteRenders[visualIndex].sprite = listOfVisualSprites[2]; break;
                    // Names other than chipA to chipC use the fourth hint sprite.
                    default: listOfVisualSpriteRenders[visualIndex].sprite = listOfVisualSprites[3]; break;
                }

                visualIndex++;
            }

            // Wall sprites have no default case, so an unlisted name leaves that renderer's sprite
            // unchanged.
            switch (itemNames[nameIndex])
            {
                case "chipA": listOfWallRenderSprites[i].sprite = listOfWallVisualSprites[0]; break;
                case "chipB": listOfWallRenderSprites[i].sprite = listOfWallVisualSprites[1]; break;
                case "chipC": listOfWallRenderSprites[i].sprite = listOfWallVisualSprites[2]; break;
                case "chipD": listOfWallRenderSprites[i].sprite = listOfWallVisualSprites[3]; break;
            }

            itemNames.RemoveAt(nameIndex);
        }
    }

    public void OnActivateTarget()
    {
        if (isActivating)
        {
            return;
        }

        StartCoroutine(OnProcessInput());
    }

    private IEnumerator OnProcessInput()
    {
        isActivating = true;

        yield return new WaitForSeconds(0.2f);

        // Displays reset one by one 0.15 s apart. Example with 3 sockets: 0.2 + 0.45 + 1 + 0.75 =
        // 2.4 s for a full run.
        for (int i = 0; i < listOfChipHolders.Count;)
        {
            listOfChipHolders[i].OnResetLCD(); 
            yield return new WaitForSeconds(0.15f);
            i++;
        }

        yield return new WaitForSeconds(1f);

        var didCompleteCorrect = true;

        // Checks run from the last socket to the first; a failure does not stop the loop, so every
        // display updates.
        for (int i = listOfChipHolders.Count - 1; i >= 0;)
        {
            listOfChipHolders[i].OnCheckInsert();
            if (!listOfChipHolders[i].isCorrectChipInserted)
            {
                didCompleteCorrect = false;
            }

            yield return new WaitForSeconds(0.25f);
            i--;
        }

        if (didCompleteCorrect)
            callbackOnActivation?.Invoke();
        
        isActivating = false;

    }
}
