/*
 * Animates a computer prop by shifting texture offsets. A keyboard material steps through atlas
 * cells, a screen material shows one of several states, and a list of parts rock back and forth.
 * Setting madAction to true blanks the screen and scrolls it for four seconds while the keyboard
 * steps through the line cells every 0.1 seconds. After that the screen switches to the message
 * state. State 3 also triggers the door animation and shows a two-second percentage fill.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class PCKeyboard : MonoBehaviour
{
    [SerializeField]
    private Material keyboardMat = null;

    [SerializeField]
    private Material screenMat = null;

    [SerializeField]
    private TextMeshProUGUI screenText = null;
    [SerializeField]
    private Animator screenAnim = null;
    private bool progressBarFill = false;
    private float progressBarTime = 0f, progressBarStartTime;
    
    [SerializeField]
    private List<movingParts> itemsMoving = new List<movingParts>();

    [System.Serializable]
    public class movingParts
    {
        public Transform trans;
        public bool dirForward;
        public float rotateTime;
        public float rotateSpeed;
    }

    /// <summary>
    /// Shared by both keyboard paths; it counts down in Update and decides when the next keyboard
    /// cell is shown.
    /// </summary>
    private float cooldown = 2f;
    [SerializeField]
    private List<Vector2> possibleImages = new List<Vector2>();
    [SerializeField]
    private List<Vector2> lineImages = new List<Vector2>();

    /// <summary>
    /// Pool of cell indices 0 to 3 into possibleImages, so that list needs at least four entries
    /// for this path.
    /// </summary>
    private List<int> randomShots = new List<int>();
    private int prevItem = -1;

    private Vector2 currentScreenVec = Vector2.zero;

    private float madCooldown = 0f;
    private bool _madAction = false;

    [HideInInspector]
    public bool madAction
    {
        get
        {
            return _madAction;
        }
        set
        {
            // Zeroing the cooldown makes the next Update show the first line cell at once. Setting
            // false only stores the flag.
            if (value)
            {
                cooldown = 0f;
                madCooldown = 4f;
                OnSetScreenState(1);
            }
            _madAction = value;
        }
    }

    private void Start()
    {
        randomShots.Add(0);
        randomShots.Add(1);
        randomShots.Add(2);
        randomShots.Add(3);
        OnSetScreenState(0);
    }

    /// <summary>
    /// Draws cells without repeats. Each pick leaves the pool. When the pool empties, it is
    /// refilled with the other three indices while the last pick is held back. That pick returns
    /// after the next draw, so the same cell never shows twice in a row.
    /// </summary>
    private void OnDebugUpdate()
    {
        cooldown -= Time.deltaTime;
        if (cooldown <= 0f)
        {
            cooldown = 0.15f;
            int rand = UnityEngine.Random.Range(0, randomShots.Count);
            int index = randomShots[rand];
            randomShots.RemoveAt(rand);
            currentKeyboardVec = possibleImages[index];
            if (randomShots.Count == 0)
            {
                prevItem = index;
                //Reset List
                for (int i = 0; i < 4; i++)
                {
                    if (i != index)
                        randomShots.Add(i);
                }
            }
            else if (prevItem != -1)
            {
                randomShots.Add(prevItem);
                prevItem = -1;
            }

            keyboardMat.SetTextureOffset("_MainTex", currentKeyboardVec);
        }
    }


    private int lineImageIndex = 0;
    private Vector2 currentKeyboardVec = Vector2.zero;
    private void Update()
    {
        if (progressBarFill)
        {
            progressBarTime -= Time.deltaTime;
            // Shows elapsed time as a percentage: with a 2-second fill and 0.5 seconds left, (1 -
            // 0.25) * 100 shows 75%.
            screenText.text = Mathf.Clamp(((1f - (progressBarTime / progressBarStartTime)) * 100f), 0f, 100f).ToString("F0") + "%";

            if (progressBarTime <= 0f)
            {
                progressBarFill = false;
            }
        }
        cooldown -= Time.deltaTime;

        if (madCooldown > 0f)
        {
            madCooldown -= Time.deltaTime;

            // When the four seconds run out, the flag clears and the screen moves to the message
            // state.
            if (madCooldown <= 0f)
            {
                madCooldown = 0f;
                madAction = false;

                OnSetScreenState(2);//After
            }
            else
            {
                // Scrolls the black screen cell down by half the atlas height per second.
                currentScreenVec.y -= Time.deltaTime * 0.5f;
                screenMat.SetTextureOffset("_MainTex", currentScreenVec);
            }
            
            
        }

        //for the line based images 
        if (cooldown <= 0f)
        {
            if (madAction)
            {
                cooldown = 0.1f;
                currentKeyboardVec = lineImages[lineImageIndex];
                lineImageIndex++;
                if (lineImageIndex > lineImages.Count - 1)
                {
                    lineImageIndex = 0;
                }
            }
            else
            {
                // Idle mode shows a random cell for a random 0.5 to 2 seconds.
                cooldown = UnityEngine.Random.Range(0.5f, 2f);
                currentKeyboardVec = possibleImages[UnityEngine.Random.Range(0, possibleImages.Count)];
            }

            keyboardMat.SetTextureOffset("_MainTex", currentKeyboardVec);
        }


        for (int i = 0; i < itemsMoving.Count; i++)
        {
            itemsMoving[i].rotateTime -= Time.deltaTime;
            // Each part reverses direction after a random 3 to 6 seconds.
            if (itemsMoving[i].rotateTime <= 0f)
            {
                itemsMoving[i].rotateTime = UnityEngine.Random.Range(3f, 6f);
                itemsMoving[i].dirForward = !itemsMoving[i].dirForward;
            }

            if (itemsMoving[i].dirForward)
            {
                // Speed ramps by 2 per second toward plus or minus 5. The check comes before the
                // step, so it can end slightly past 5.
                if (itemsMoving[i].rotateSpeed < 5f)
                {
                    itemsMoving[i].rotateSpeed += Time.deltaTime * 2f;
                }
            }
            else
            {
                if (itemsMoving[i].rotateSpeed > -5f)
                {
                    itemsMoving[i].rotateSpeed -= Time.deltaTime * 2f;
                }
            }
            // Rotation is in degrees per frame about the world back axis; a negative speed turns
            // the other way.
            itemsMoving[i].trans.Rotate(Vector3.back * itemsMoving[i].rotateSpeed, Space.World); 
        }
    }

    public void OnSetScreenState(int screenState = 0)
    {
        //0 = Line
        //1 = Black
        //2 = My Message
        //3 = Progressbar
        if (screenState == 0)
        {
            currentScreenVec.x = 0f;
            currentScreenVec.y = 0.25f;
            // The text's parent is the panel that is shown and hidden together with the text.
            screenText.transform.parent.gameObject.SetActive(true);
            // Shows the local time in short format.
            screenText.text = System.DateTime.Now.ToShortTimeString();
        }

        else if (screenState == 1)
        {
            screenText.transform.parent.gameObject.SetActive(false);
            currentScreenVec.x = 0.5f;
            currentScreenVec.y = 0f;
        }

        else if(screenState == 2)
        {
            currentScreenVec.x = 0f;
            currentScreenVec.y = 0.75f;
            screenText.transform.parent.gameObject.SetActive(true);
            screenText.text = "Hello";
        }
        else if (screenState == 3)
        {
            currentScreenVec.x = 0f;
            currentScreenVec.y = 0.5f;
            screenText.transform.parent.gameObject.SetActive(true);
            screenText.text = "0%";

            screenAnim.SetTrigger("OpenDoors");
            // Both times start at 2 seconds, so the fill in Update runs from 0 to 100%.
            progressBarStartTime = progressBarTime = 2f;
            progressBarFill = true;
        }
        else
        {
            // Any other value shows the atlas cell at the origin and leaves the text as it was.
            currentScreenVec.x = 0f;
            currentScreenVec.y = 0f;
        }

        screenMat.SetTextureOffset("_MainTex", currentScreenVec);
    }
}
