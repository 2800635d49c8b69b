/*
 * Moves a body along its local X axis between two limits while the move buttons are held, easing
 * the speed up and down. OnMoveX_Positive and OnMoveX_Negative are called while a button is held;
 * each raises the speed and arms a short timeout in Update. When the timeout lapses, FixedUpdate
 * resets the button textures and slows the body to rest. Update also shifts the centre screen's
 * texture at random intervals.
 */
using UnityEngine;

public class MovableMachine : MonoBehaviour
{
    [Header("Object")]
    [SerializeField]
    private Transform moveBody = null;

    [Header("Limits")]
    [SerializeField]
    private float minX = 0;
    [SerializeField]
    private float maxX = 0;

    [Header("Visual")]
    [SerializeField]
    private MeshRenderer meshRendererLeft = null;
    [SerializeField]
    private MeshRenderer meshRendererRight = null;
    [SerializeField]
    private MeshRenderer meshRendererCenter = null;

    private float moveSpeedX = 0;

    private bool MoveActiveX = false;
    bool materialResetLeft = true;
    bool materialResetRight = true;

    private Vector3 moveVec = Vector3.zero;

    private int _buttonSkipFrame = 1;

    private Vector2 midScreenVec = new Vector2(0, 0);
    private float timeMidChange = 2.0f;

    // Start is called before the first frame update
    void Start()
    {
        moveVec = moveBody.localPosition;
    }

    public void OnMoveX_Positive()
    {
        if (moveSpeedX < 0.0f)
        {
            moveSpeedX = 0.0f;
        }

        // Speed grows by 0.04 per second of held input and is capped at 0.3 per physics step; at
        // 60 calls a second that takes about 450 calls, or 7.5 s.
        moveSpeedX += Time.deltaTime * 0.04f;

        if (moveSpeedX > 0.3f)
        {
            moveSpeedX = 0.3f;
        }

        _buttonSkipFrame = 1;
        MoveActiveX = true;
        // Offsets the button texture by half along V to show it pressed; Renderer.material gives
        // this renderer its own copy.
        meshRendererLeft.material.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));
        materialResetLeft = false;
    }

    public void OnMoveX_Negative()
    {
        if (moveSpeedX > 0.0f)
        {
            moveSpeedX = 0.0f;
        }

        moveSpeedX -= Time.deltaTime * 0.04f;

        if (moveSpeedX < -0.3f)
        {
            moveSpeedX = -0.3f;
        }

        _buttonSkipFrame = 1;
        MoveActiveX = true;
        meshRendererRight.material.SetTextureOffset("_MainTex", new Vector2(0, 0.5f));
        materialResetRight = false;
    }
    

    // Update is called once per frame
    void Update()
    {
        if (timeMidChange > 0)
        {
            timeMidChange -= Time.deltaTime;

            if (timeMidChange <= 0)
            {
                // After the first 2 s, the centre texture jumps to a random V offset every 1 to 2
                // s.
                timeMidChange = Random.Range(1.0f, 2.0f);
                midScreenVec.y = Random.Range(0.0f, 1.0f);
                meshRendererCenter.material.SetTextureOffset("_MainTex", midScreenVec);
            }
        }

        // -1 = disabled counter
        if (_buttonSkipFrame == -1)
        {
            return;
        }

        // Skip 1 frame after each input
        if (_buttonSkipFrame > 0)
        {
            // An input sets the counter to 1, and the next Update drops it to 0. One more Update
            // without input sets -1 and stops movement, so input must arrive at least every second
            // frame to keep the body moving.
            _buttonSkipFrame--;
            return;
        }

        // If there was no input, cancel movement
        if (_buttonSkipFrame <= 0)
        {
            _buttonSkipFrame = -1;
            MoveActiveX = false;
        }
    }

    private void FixedUpdate()
    {
        if (!MoveActiveX)
        {
            if (!materialResetLeft)
            {
                materialResetLeft = true;
                meshRendererLeft.material.SetTextureOffset("_MainTex", Vector2.zero);
            }

            if (!materialResetRight)
            {
                materialResetRight = true;
                meshRendererRight.material.SetTextureOffset("_MainTex", Vector2.zero);
            }

            if (moveSpeedX > 0)
            {
                // Slows by 0.05 per second toward zero without crossing it; with a 0.02 s fixed
                // step, a speed of 0.3 takes 300 steps, or 6 s, to stop.
                moveSpeedX -= Time.deltaTime * 0.05f;
                
                if (moveSpeedX <= 0)
                {
                    moveSpeedX = 0;
                }
            }
            else if (moveSpeedX < 0)
            {
                moveSpeedX += Time.deltaTime * 0.05f;

                if (moveSpeedX >= 0.0f)
                {
                    moveSpeedX = 0;
                }
            }
        }

        // Speed is added once per physics step, not scaled by time. At a limit the speed is kept,
        // so the body rests there until the speed changes sign.
        moveVec.x = Mathf.Clamp(moveVec.x + moveSpeedX, minX, maxX);

        moveBody.localPosition = moveVec;
    }
}
