/*
 * Runs a slot puzzle. In Awake each slot gets a different required card, drawn at random from
 * possibleItems, and shows its material on the slot's hint card. Activating the sensor closes the
 * top doors and checks each slot's box for a collider whose name contains the required value,
 * lighting the matching machine key. If every slot matches, the goal sequence opens the exit gates
 * and invokes the completion callback. Otherwise the doors open, the signal shows an error, and
 * two seconds later the sensor works again. After success the signal and machine screen keep
 * animating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Reciever : MonoBehaviour
{
    /// <summary>
    /// Blocks further sensor activations while a check runs. Only a failed check clears it, so
    /// after success the sensor stays inactive.
    /// </summary>
    private bool waitingForFunction = false;

    public AudioSource itemClouseSound;
    public AudioSource itemOpenSound;

    [System.Serializable]
    public class CardItems
    {
        public string value;
        public Material mat;
    }

    [Header("What items can be filled")]
    public List<CardItems> possibleItems = new List<CardItems>();

    [System.Serializable]
    public class RecieverItem
    {
        [Header("Check of Items")]
        public Transform center;
        public Vector3 offsetFromCenter;
        /// <summary>
        /// Half extents of the world-aligned overlap box placed at center plus offset.
        /// </summary>
        public Vector3 checkVector;
        public LayerMask checkMask;

        [Header("Doors")]
        public GameObject doorTop;
        public float topValue_Open;
        public float topValue_Clouse;
        public GameObject doorBottom;
        public float bottomValue_Open;
        public float bottomValue_Clouse;

        [Header("Particles")]
        public ParticleSystem particle;

        [Header("Visual Hint")]
        public GameObject cardToShow;

        [Header("Requirements")]
        public string itemNameReq = "";
    }
    public List<RecieverItem> itemsToFill = new List<RecieverItem>();

    [System.Serializable]
    public class GateItem
    {
        public GameObject gateL;
        public GameObject gateR;
        /// <summary>
        /// Local Z distance each gate slides: the left gate moves negative, the right gate
        /// positive.
        /// </summary>
        public float openGateX;
    }
    [Space(3f)]
    public GateItem exitSpot;
    public AudioSource exitSound;
    public AudioSource exitBeamSound;
    public ParticleSystem exitParticles;
    public GameObject exitBeam;

    [Space(3f)]
    public UnityEvent OnCompleteCallback;

    [Space(6f)]
    public GameObject signalOperator = null;
    private Material signalMat;
    private float signalMatVecY = 0f;
    private float signalMatTimer = 0f;

    private bool completedFunction = false;

    [Space(6f),Header("Machine Feedback")]
    public GameObject machine = null;
    private bool updateMachine = false;
    private Material machineLCD;
    public AudioClip combinationWrong, combinationCorrect;

    private void Awake()
    {
        if (signalOperator != null)
        {
			// Edits the shared second material, so every renderer that uses it changes too.
			signalMat = signalOperator.GetComponent<MeshRenderer>().sharedMaterials[1];
            signalMat.SetTextureOffset("_MainTex", new Vector2(0f, 0.5f));
        }

        if (machine != null)
        {
            updateMachine = true;
            var materials = machine.GetComponent<MeshRenderer>().sharedMaterials;
            foreach (var item in materials)
            {
                // Key materials are stored in renderer order and indexed by slot number, so there
                // must be at least one per slot.
                if (item.name.Contains("freeze_pc_2_key_"))
                {
                    machineKeys.Add(item);
                    item.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
                }
                else if (item.name == "freezer_pc_2_lcd")
                {
                    machineLCD = item;
                    machineLCD.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
                }
            }           
        }
        
        // Drawing from a copy and removing each pick keeps the slots' cards distinct.
        // possibleItems needs at least as many entries as itemsToFill.
        List<CardItems> tempList = new List<CardItems>(possibleItems);
        int cardIndex = 0;     
        foreach (var item in itemsToFill)
        {
            cardIndex = Random.Range(0, tempList.Count);
            item.itemNameReq = tempList[cardIndex].value;  
            // Assigning material gives this renderer its own material instance.
            item.cardToShow.GetComponent<MeshRenderer>().material = tempList[cardIndex].mat;
            tempList.RemoveAt(cardIndex);
        }
    }

    private void Start()
    {
        
    }

    #region VisualSignal
    private void Update()
    {
        if (Debug.isDebugBuild)
        {
            // In debug builds only, the Z key starts the goal sequence directly.
            if (Input.GetKeyDown(KeyCode.Z))
            {
                OnActivateGoal();
            }
        }
        

        if (completedFunction)
        {
            if (signalMatTimer > 0f)
            {
                signalMatTimer -= Time.deltaTime;
            }
            else
            {
                // The current offset is applied and then toggled, so the light alternates between
                // the two cells at random 0.8 to 2.2 second intervals, starting at 0.
                signalMatTimer = Random.Range(0.8f, 2.2f);
                if (signalMat != null)
                {
                    signalMat.SetTextureOffset("_MainTex", new Vector2(0f, signalMatVecY));
                }
                signalMatVecY = signalMatVecY == 0.75f ? 0f : 0.75f ;
            }

            if (updateMachine)
            {
                machineLCD.SetTextureOffset("_MainTex", machineLCDVec);
                // The LCD scrolls upward and wraps past 1, picking a new speed on each wrap.
                machineLCDVec.y += textScrollSpeed * Time.deltaTime;
                if (machineLCDVec.y >= 1f)
                {
                    machineLCDVec.y = machineLCDVec.y - 1f;
                    textScrollSpeed = Random.Range(0.3f, 1.5f);
                }
            }
        }
    }

    private void OnSetMachineButton(int buttonIndex, bool success)
    {
        // Success moves the key to the right half of the atlas; failure returns it to the origin
        // cell.
        machineKeys[buttonIndex].SetTextureOffset("_MainTex", success ? new Vector2(0.5f, 0f) : new Vector2(0f, 0f));
    }

    private void OnSetSignalState(int type)
    {
        // The signal object is optional, as in Awake.
        if (signalMat != null)
        {
            if (type == 0)//Error
            {
                signalMat.SetTextureOffset("_MainTex", new Vector2(0f, 0.25f));
            }
            else if (type == 1)
            {
                signalMat.SetTextureOffset("_MainTex", new Vector2(0f, 0.5f));
            }
        }

        if (updateMachine)
        {
            if (type == 0)//Error
            {
                machineLCD.SetTextureOffset("_MainTex", new Vector2(0f, 0.5f));
            }
            else if (type == 1)
            {
                machineLCD.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
            }
        }
    }
    #endregion

    private bool goalShowingActive = false;
    private void OnActivateGoal()
    {
        // Stops overlapping runs. The guard clears two seconds after the sequence starts, so the
        // debug key can replay it, which invokes the callback again.
        if (goalShowingActive)
            return;

        goalShowingActive = true;

        StartCoroutine(GoalShow());
    }

    private List<Material> machineKeys = new List<Material>();
    private Vector2 machineLCDVec = new Vector2(0f, 0f);
    private float textScrollSpeed = 0.5f;
    private IEnumerator GoalShow()
    {
        exitBeamSound.Play();
        // Red with zero alpha, so the beam starts invisible before the fade in.
        exitBeam.GetComponent<MeshRenderer>().material.color = new Color(1f, 0f, 0f, 0f);
		yield return new WaitForSeconds(0.5f);
        GameCamera.Instance.OnShakeCamera(0.1f, 1f, 0);
        if (exitParticles != null)
        {
            exitParticles.Play();
        }

        LeanTween.alpha(exitBeam, 0.74f, 0.3f);
        LeanTween.scaleX(exitBeam, 2f, 1.24f).setEase(LeanTweenType.easeOutSine);

        // Fades out after a one-second delay, overlapping the scale tween.
        LeanTween.alpha(exitBeam, 0f, 0.3f).setDelay(1f);

        LeanTween.moveLocalZ(exitSpot.gateL, -exitSpot.openGateX, 1.24f).setEase(LeanTweenType.easeOutSine);
        LeanTween.moveLocalZ(exitSpot.gateR, exitSpot.openGateX, 1.24f).setEase(LeanTweenType.easeOutSine);
		
		
		if (OnCompleteCallback != null)
        {
            OnCompleteCallback.Invoke();
        }
        
        if (updateMachine)
        {
            // Switches the LCD to the half of the atlas that Update then scrolls.
            machineLCDVec = new Vector2(0.5f, 0f);
        }

        // Turns on the signal and LCD animation in Update.
        completedFunction = true;
        exitSound.Play();

        yield return new WaitForSeconds(2f);

        goalShowingActive = false;
    }

    #region Interaction
    public void OnActivateSensor()
    {
        if (waitingForFunction)
            return;

        waitingForFunction = true;
        StartCoroutine(OnCheckAllItems());
    }
    private void OnOperateDoors(bool top, bool open, float extraDelay = 0f)
    {
        // The same delay applies to every slot.
        float nextDelay = extraDelay;
        for (int i = 0; i < itemsToFill.Count; i++)
        {
            if (top)
            {
                LeanTween.moveLocalZ(itemsToFill[i].doorTop, open ? itemsToFill[i].topValue_Open : itemsToFill[i].topValue_Clouse, 0.3f).setEase(LeanTweenType.easeOutSine).setDelay(nextDelay);
                // Open doors lose their collider so items can pass; closed doors get it back.
                itemsToFill[i].doorTop.GetComponent<Collider>().enabled = !open;
            }
            else
            {
                LeanTween.moveLocalZ(itemsToFill[i].doorBottom, open ? itemsToFill[i].bottomValue_Open : itemsToFill[i].bottomValue_Clouse, 0.3f).setEase(LeanTweenType.easeOutSine).setDelay(nextDelay);
                itemsToFill[i].doorBottom.GetComponent<Collider>().enabled = !open;
            }    
        }

        if (open)
        {
            itemOpenSound.pitch = Random.Range(0.9f, 1.1f);
            itemOpenSound.PlayDelayed(extraDelay);
        }
        else
        {
            itemClouseSound.pitch = Random.Range(0.9f, 1.1f);
            itemClouseSound.PlayDelayed(extraDelay);
        }
        
    }

    private IEnumerator OnCheckAllItems()
    {

        // Closing the top doors and then waiting half a second gives the tween time to run before
        // the boxes are checked.
        OnOperateDoors(true, false);
        yield return new WaitForSeconds(0.5f);

        //Check if all items each box has its own correct item
        bool itemCorrect = false;
        int correctItemCount = 0;
        for (int i = 0; i < itemsToFill.Count; i++)
        {
            itemCorrect = false;
            // A slot counts as right if any collider in its box has a name containing the required
            // value.
            foreach (var hit in Physics.OverlapBox(itemsToFill[i].center.position + itemsToFill[i].offsetFromCenter, itemsToFill[i].checkVector, Quaternion.identity, itemsToFill[i].checkMask))
            {
                if (hit.name.Contains(itemsToFill[i].itemNameReq))
                {
                    itemCorrect = true;
                    break;
                }
            }

            if (!itemCorrect)//WRONG
            {
                OnSetMachineButton(i, false);
            }
            else//RIGHT
            {
                correctItemCount++;
                OnSetMachineButton(i, true);
                itemsToFill[i].particle.Play();
            }
        }
        yield return new WaitForSeconds(0.5f);

        //If Missing items, wait 1 sec till reset
        if (correctItemCount != itemsToFill.Count)
        {
            
            // Top and bottom doors open together. A second later the bottom ones close again,
            // while the top ones stay open.
            OnOperateDoors(true, true);
            OnOperateDoors(false, true);
            OnSetSignalState(0);
            AudioSource.PlayClipAtPoint(combinationWrong, transform.position);

            yield return new WaitForSeconds(1f);

            OnOperateDoors(false, false);
            for (int i = 0; i < itemsToFill.Count; i++)
            {
                itemsToFill[i].particle.Stop();
            }

            yield return new WaitForSeconds(1f);

            // The keys keep the state this check gave them until the next check sets them again.
            OnSetSignalState(1);
            waitingForFunction = false;
        }
        else
        {
            AudioSource.PlayClipAtPoint(combinationCorrect, transform.position);
            // waitingForFunction stays set, so the sensor ignores later activations.
            OnActivateGoal();
        }

    }
    #endregion
}
