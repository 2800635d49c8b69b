/*
 * Runs a code keypad that holds a target code and a four-slot entry string. The entry is shown in
 * a shared menu text field, and key indices arrive through MenuController's OnKeypadAction event.
 * Awake builds a random code unless a custom one is to be assigned; Start subscribes to the event
 * and OnDestroy unsubscribes. Each key fills the first empty slot or clears the last filled one. A
 * full entry that matches blinks, shifts the keypad texture, hides the keypad and fires
 * onCallback, while a full wrong entry blinks and resets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Keypad : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshPro wallTextField = null;
    private TMPro.TextMeshProUGUI textField = null;
    
    [SerializeField]
    private int maxSymbols = 0;
    [SerializeField]
    private bool customCodeAssign = false;

    [Header("What should happen on comb")]
    public UnityEvent onCallback;
    [Header("Keypad Animation")]
    public bool EnableAnimation;
    [ConditionalHide("EnableAnimation", true)]
    public GameObject keypadObj;

    private Material keypadMat;

    [System.Serializable]
    public class KeypadValue
    {
        public int index;
        public string str;
    }

    [Header("Colors from feedback")]
    [SerializeField]
    private Color baseColor = Color.white;
    [SerializeField]
    private Color wrongColor = Color.white;
    [SerializeField]
    private Color correctColor = Color.white;

    /// <summary>
    /// Target code as digits joined by single spaces, compared directly with currentCombination in
    /// its '- - - -' format, so only a four-digit code can match.
    /// </summary>
    private string combination = "";
    private string currentCombination = "- - - -";

    [Header("Values for each key index")]
    public List<KeypadValue> keyData = new List<KeypadValue>();

    [Header("Sounds")]
    public AudioClip keyPress;
    public AudioClip keyWrong;
    public AudioClip keyCorrect;


    private bool isAvailable = true;

    private IEnumerator blinkWrongCourantine = null;

    private void Awake()
    {
        if (!customCodeAssign)
        {
            OnAssignDefaultCode();
        }

        if (EnableAnimation)
        {
            // Uses the renderer's second shared material, so the offset change affects every
            // renderer sharing that material.
            keypadMat = keypadObj.GetComponent<MeshRenderer>().sharedMaterials[1];
            keypadMat.SetTextureOffset("_MainTex", Vector2.zero);
        }

        textField = MenuController.Instance.keypadTextHolder;
    }

    /// <summary>
    /// Appends digits to combination, space-separated: {4, 0, 7, 1} gives '4 0 7 1' when
    /// combination starts empty, while the wall text shows '4071'.
    /// </summary>
    public void OnAssignCustomCode(List<int> values)
    {
        int digit = 0;
        string wallString = "";

        for (int i = 0; i < values.Count; i++)
        {
            digit = values[i];
            
            if (i == 0)
            {
                combination += digit;
            }
            else
            {
                combination += " " + digit;
            }
            
            wallString += digit;
        }

        if (wallTextField != null)
        {
            wallTextField.SetText(wallString);
        }
    }

    private void OnAssignDefaultCode()
    {
        int digit = 0;
        string wallString = "";

        for (int i = 0; i < maxSymbols; i++)
        {
            // Random.Range with ints excludes the upper bound, so each digit is 0 to 9.
            digit = Random.Range(0, 10);
            if (i == 0)
            {
                combination += digit;
            }
            else
            {
                combination += " " + digit;
            }

            wallString += digit;
        }

        if (wallTextField != null)
        {
            wallTextField.SetText(wallString);
        }

        if (Debug.isDebugBuild)
        {
            Debug.LogWarning("Door Combination [" + combination + "]");
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        MenuController.Instance.OnKeypadAction += OnCheckActionFromKeypad;
    }
    
    private void OnDestroy()
    {
        MenuController.Instance.OnKeypadAction -= OnCheckActionFromKeypad;
    }

    private void OnCheckActionFromKeypad(int value)
    {
        if (!isAvailable)
        {
            return;
        }

        // Stops a running wrong-code blink and clears the entry first, so a key pressed during the
        // blink starts a fresh entry.
        OnResetBlink();

        foreach(KeypadValue key in keyData)
        {
            if (key.index == value)
            {
                if (key.str == "-")
                {
                    // Slots sit at positions 0, 2, 4 and 6, so the last filled slot is two
                    // characters before the first dash: for '3 5 - -' the first dash is at 4 and
                    // the 5 at 2 is erased. A dash at 0 means nothing to erase; -1 means no dash,
                    // and nothing is erased.
                    int i = currentCombination.IndexOf("-");

                    if (i <= 0)
                    {
                        break;
                    }

                    currentCombination = currentCombination.Remove(i - 2, 1);
                    currentCombination = currentCombination.Insert(i - 2, "-");
                }
                else
                {
                    // Writes the key's text into the first empty slot.
                    int i = currentCombination.IndexOf("-");
                    currentCombination = currentCombination.Remove(i, 1);
                    currentCombination = currentCombination.Insert(i, key.str);
                }

                // Only the first keyData entry with this index is used.
                break;
            }
        }

        AudioSource.PlayClipAtPoint(keyPress, GameCamera.Instance.transform.position);

        if (currentCombination == combination)
        {
            isAvailable = false;
            StartCoroutine(OnBlinkCorrect());
            AudioSource.PlayClipAtPoint(keyCorrect, GameCamera.Instance.transform.position);
        }
        else
        {
            // A wrong entry counts only once no empty slot is left; partial entries just update
            // the display.
            if (currentCombination.IndexOf("-") == -1)
            {
                blinkWrongCourantine = OnBlinkWrong();
                StartCoroutine(blinkWrongCourantine);
                AudioSource.PlayClipAtPoint(keyWrong, GameCamera.Instance.transform.position);
            }
        }

        textField.SetText(currentCombination);
    }

    private void OnDoCompleteSteps()
    {
        OnHideKeypad();
        onCallback.Invoke();
    }

    private void OnResetBlink()
    {
        if (blinkWrongCourantine != null)
        {
            StopCoroutine(blinkWrongCourantine);
            blinkWrongCourantine = null;
            OnResetKeypad();
        }
    }


    private IEnumerator OnBlinkWrong()
    {
        // Two cycles of 0.1 s on and 0.1 s off, 0.4 s in all, before the entry is cleared.
        int blinkTimes = 2;

        do
        {
            textField.color = wrongColor;
            yield return new WaitForSeconds(0.1f);
            textField.color = baseColor;
            yield return new WaitForSeconds(0.1f);

            blinkTimes--;
        }
        while (blinkTimes > 0);

        OnResetKeypad();
    }

    private IEnumerator OnBlinkCorrect()
    {
        int blinkTimes = 2;

        do
        {
            textField.color = correctColor;
            yield return new WaitForSeconds(0.1f);
            textField.color = baseColor;
            yield return new WaitForSeconds(0.1f);

            blinkTimes--;
        }
        while (blinkTimes > 0);

        if (EnableAnimation)
        {
            // Shifts the keypad texture by half along U once the code is accepted.
            keypadMat.SetTextureOffset("_MainTex", new Vector2(0.5f, 0.0f));
        }

        OnDoCompleteSteps();
    }

    private void OnResetKeypad()
    {
        textField.color = baseColor;
        currentCombination = "- - - -";
        textField.SetText(currentCombination);
    }

    public void OnOpenKeypad()
    {
        if (!isAvailable)
        {
            return;
        }

        OnResetKeypad();
        // Player input stays off while the keypad is open.
        GameLogic.IsInputEnabled = false;
        MenuController.Instance.OnShowKeypad();
    }

    public void OnHideKeypad()
    {
        // Keeps the keypad from reopening or taking keys after it is hidden.
        isAvailable = false;
        MenuController.Instance.OnHideKeypad();
    }
}
