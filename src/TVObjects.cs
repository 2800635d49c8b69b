/*
 * Runs a code puzzle: Start gives each activation code a random sequence of distinct icons and
 * each input slot a distinct random starting icon. Activating an input cycles its icon on the
 * teleport display and TV placeholder. A transfer checks the inputs against each code, fires the
 * first match, and then a return signal. A channel switch cycles four screen states.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TVObjects : MonoBehaviour
{
    [Header("Setup")]
    [SerializeField] int maxInputs = 3;

    [Space(5)]
    [SerializeField] List<Sprite> iconList = new List<Sprite>();
    [SerializeField] List<SpriteRenderer> placeHolderList = new List<SpriteRenderer>();

    [SerializeField] List<DisplayTeleport> listOfTeleportDisplays = new List<DisplayTeleport>();

    [Space(5)]
    [SerializeField] List<activationCodes> possibleActivationCodes = new List<activationCodes>();

    [SerializeField] UnityEvent onSignalReturnCallback;

    private List<int> currentMachineIndex = new List<int>();

    [SerializeField] GameObject Screen_Error;
    [SerializeField] GameObject Screen_Items;

    [Header("TV Channels")]
    [SerializeField] GameObject ChannelCam_1;
    [SerializeField] GameObject ChannelCam_2;
    [SerializeField] GameObject ChannelScreen;

    [Space(5)]
    [SerializeField] GameObject ChannelBlack;
    [SerializeField] GameObject ChannelRandom;

    private int currentChannelIndex;

    void Start()
    {
        List<int> iconPool = new List<int>();
        int iconIndex = 0;

        // Setup Codes
        foreach (activationCodes possibleCode in possibleActivationCodes)
        {
            // Each code draws from a full pool of its own.
            iconPool.Clear();
            for (int i = 0; i < iconList.Count; i++)
            {
                iconPool.Add(i);
            }

            possibleCode.indexOrderReq = new List<int>();

            // Draws one icon per placeholder without replacement, so a code never repeats an icon.
            // This needs iconList to have at least as many entries as placeHolderList, and each
            // code's two sprite lists to have that many renderers.
            for (int i = 0; i < placeHolderList.Count; i++)
            {
                iconIndex = iconPool[Random.Range(0, iconPool.Count)];
                iconPool.RemoveAt(iconPool.IndexOf(iconIndex));


                possibleCode.indexOrderReq.Add(iconIndex);
                possibleCode.listOfSprites[i].sprite = iconList[iconIndex];
                possibleCode.listOfSpritesExtra[i].sprite = iconList[iconIndex];
            }
        }

        List<int> inputPool = new List<int>();
        for (int i = 0; i < maxInputs; i++)
        {
            inputPool.Add(i);
        }

        // Shuffles 0..maxInputs-1 into the slots so each starts on a different icon, for example
        // 2, 0, 1 with three inputs. This also fills currentMachineIndex, which the input and
        // transfer methods index by slot.
        for (int i = 0; i < maxInputs; i++)
        {
            int poolIndex = Random.Range(0, inputPool.Count);
            currentMachineIndex.Add(inputPool[poolIndex]);
            OnUpdateTV(i, inputPool[poolIndex]);
            listOfTeleportDisplays[i].OnSetStartIcon(iconList[inputPool[poolIndex]]);
            inputPool.RemoveAt(poolIndex);
        }
    }
    /// <summary>
    /// Cancelling tweens on Screen_Items first drops any pending restore, so a repeated error
    /// restarts the two-second timer.
    /// </summary>
    public void OnShowError()
    {
        LeanTween.cancel(Screen_Items);

        Screen_Error.SetActive(true);
        Screen_Items.SetActive(false);

        LeanTween.delayedCall(Screen_Items, 2f, () =>
        {
            Screen_Error.SetActive(false);
            Screen_Items.SetActive(true);
        });
    }

    public void OnUpdateTV(int inputField, int inputValue)
    {
        placeHolderList[inputField].sprite = iconList[inputValue];
    }

    public void OnActivateInput(int index)
    {

        if (!listOfTeleportDisplays[index].canChangeIcon)
        {
            return;
        }

        // Wraps after the last icon, so with five icons 4 goes to 0. A display whose canChangeIcon
        // is false leaves the slot unchanged.
        currentMachineIndex[index] += 1;
        if (currentMachineIndex[index] >= iconList.Count)
        {
            currentMachineIndex[index] = 0;
        }

        listOfTeleportDisplays[index].OnChangeIcon(iconList[currentMachineIndex[index]]);
        OnUpdateTV(index, currentMachineIndex[index]);
    }
    public void OnActivateTransfer()
    {
        bool isCorrectMachine = true;

        foreach (activationCodes possibleCode in possibleActivationCodes)
        {
            isCorrectMachine = true;
            // A code matches only when every required index equals the input at the same position.
            // Only the first matching code fires, half a second later.
            for (int i = 0; i < possibleCode.indexOrderReq.Count; i++)
            {
                if (possibleCode.indexOrderReq[i] != currentMachineIndex[i])
                {
                    isCorrectMachine = false;
                }
            }

            if (isCorrectMachine)
            {
                LeanTween.delayedCall(0.5f, () =>
                {
                    possibleCode.onCallback.Invoke();
                });
                break;
            }
        }

        // Fires after one second whether or not a code matched, so it comes after any code
        // callback.
        LeanTween.delayedCall(1, () =>
        {
            if(onSignalReturnCallback != null)
            {
                onSignalReturnCallback.Invoke();
            }
        });

    }

    public void OnChangeChannel()
    {
        currentChannelIndex++;
        // Cycles 0 to 3 and back: 0 is black, 1 the first camera, 2 random and 3 the second
        // camera. ChannelScreen shows only for the two camera channels.
        if (currentChannelIndex > 3)
        {
            currentChannelIndex = 0;
        }

        ChannelBlack.SetActive(currentChannelIndex == 0);
        ChannelCam_1.SetActive(currentChannelIndex == 1);
        ChannelRandom.SetActive(currentChannelIndex == 2);
        ChannelCam_2.SetActive(currentChannelIndex == 3);

        ChannelScreen.SetActive(currentChannelIndex == 1 || currentChannelIndex == 3);


    }



    /// <summary>
    /// Holds one accepted code: Start fills indexOrderReq with the required icon index for each
    /// input slot, and both sprite lists display those icons.
    /// </summary>
    [System.Serializable]
    public class activationCodes
    {
        [Space(4)]
        public UnityEvent onCallback;


        public List<SpriteRenderer> listOfSprites = new List<SpriteRenderer>();
        public List<SpriteRenderer> listOfSpritesExtra = new List<SpriteRenderer>();

        [Space(4)]
        [ReadOnly]
        public List<int> indexOrderReq = new List<int>();

    }

}
