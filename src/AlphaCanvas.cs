/*
 * Keeps one canvas alive across scene loads that shows a build label, fades out a launch image
 * once, and shows or hides a wishlist prompt. The first instance to wake becomes Instance, and any
 * later copy destroys itself. Other code changes the prompt only through the static
 * OnManageWishlistArrow and OnManageWishlistButton calls, which do nothing when no instance
 * exists. Each toggle stores the requested state and returns early when it already matches, so
 * repeated calls don't restart a tween.
 */
using UnityEngine;
using TMPro;

public class AlphaCanvas:MonoBehaviour
{
    public TextMeshProUGUI versionBuild;
    public RectTransform firstLaunchImage;
    
    #region Instancing
    public static AlphaCanvas Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);

            if (firstLaunch)
            {
                firstLaunch = false;
                // Fades the image to zero alpha over 0.3 seconds, then disables its object so it
                // no longer draws or blocks clicks.
                LeanTween.alpha(firstLaunchImage, 0, 0.3f).setOnComplete(() =>
                {
                    firstLaunchImage.gameObject.SetActive(false);
                });
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion
    
    #region Steam Wishlist
	[Header("Steam Wishlist")]
    [SerializeField] private CanvasGroup wishlistCanvas = null;
    [SerializeField] private RectTransform wishlistRect = null;
    [SerializeField] private TextMeshProUGUI wishlistText = null;
    [Space(5)]
    [SerializeField] private Vector3 wishlistVisibleVec = Vector3.zero;
    [SerializeField] private Vector3 wishlistHideVec = Vector3.zero;

    private bool firstLaunch = true;
    void Start()
    {
        bool working = false;
        // Sets the prompt label from the localization table, with working choosing between the
        // keys DEMO_P and DEMO_W.
        wishlistText.text = LocalizationManager.OnGetValue(working ? "DEMO_P" : "DEMO_W");
	}

    public void OnOpenSteamPage()
    {
        Application.OpenURL("https://store.steampowered.com/app/810590/Area_86/");
    }

    /// <summary>
    /// Both flags start true, so a first request to show either part is ignored until a hide has
    /// been requested.
    /// </summary>
    private bool arrowsVisible = true;
    private bool buttonVisible = true;

    public static void OnManageWishlistArrow(bool value)
    {
        if (Instance == null)
        {
            return;
        }
        Instance.OnWishlistArrow(value);
    }

    private void OnWishlistArrow(bool visible)
    {
        if (arrowsVisible == visible)
        {
            return;
        }
        arrowsVisible = visible;

        // Cancelling first keeps a half-finished fade from fighting the new one when the state
        // flips quickly. Ignoring timescale lets the fade still run while the game is paused at
        // timeScale 0.
        LeanTween.cancel(wishlistCanvas.gameObject);
        LeanTween.alphaCanvas(wishlistCanvas, visible ? 1 : 0, 0.25f).setEase(LeanTweenType.easeInOutSine).setIgnoreTimeScale(true);
    }

    public static void OnManageWishlistButton(bool value)
    {
        if (Instance != null) { Instance.OnWishlistButton(value); }
    }

    private void OnWishlistButton(bool visible)
    {
        if (buttonVisible == visible)
        {
            return;
        }
        buttonVisible = visible;

        LeanTween.cancel(wishlistRect.gameObject);
        // Moves between the two inspector positions in 0.25 seconds of unscaled time, and the
        // cancel above leaves only the latest move running.
        LeanTween.move(wishlistRect, visible ? wishlistVisibleVec : wishlistHideVec, 0.25f).setEase(LeanTweenType.easeInOutSine).setIgnoreTimeScale(true);
    }
    #endregion
}
