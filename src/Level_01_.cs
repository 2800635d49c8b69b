/*
 * Sets up the first level. Awake records the scene positions of the button and doors and moves the
 * button to its start height. Start slides in the HUD tab and the button, then opens and closes
 * the doors before flagging the level as loaded. The base-class highlight, pickup and activation
 * callbacks show, hide or retire floating Q and E hint indicators listed in helpHighlights; these
 * bounce between two heights until hidden. An intro coroutine lights the wall lights in sequence
 * before the same setup runs.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class Level_01_ : Level_Base
{
    [System.Serializable]
    public class HighLightAction
    {
        public GameObject obj;
        public int type; // 0 = Q / 1 = E
    }

    public RectTransform HUD_TaskTab;

    [Header("Nope Button & Doors")]
    public GameObject NopeButton;
    public Vector3 NopeButtonStartPos;
    Vector3 NopeButtonFinishPos;

    [Space(10)]
    public GameObject NopeDoors;
    public Vector3 NopeDoorOpenPos;
    Vector3 NopeDoorClosedPos;
    [Space(10)]
    public GameObject FinishDoors;
    public Vector3 FinishDoorsPos;
    public GameObject ExitSign;

    [Space(10)]
    [Header("Level Intro")]
    public Light    Light_1;
    public Light    Light_2;
    public Light    WallLight_1;
    public Light    WallLight_2;
    public Light    WallLight_3;

    [Space(10)]
    [Header("Action Indicators")]
    public GameObject       indicatorQ;
    public GameObject       indicatorE;

    [Space(10)]
    [Header("Intro Sounds")]
    public AudioSource      introSoundSource;

    public List<HighLightAction> helpHighlights = new List<HighLightAction>();

    public override void Awake()
    {
        base.Awake();
        
        if(HUD_TaskTab != null) HUD_TaskTab.anchoredPosition = new Vector2(-100,-50);
        
        // The scene placement is the button's final spot; its start position keeps that x and z
        // but takes y from the inspector value.
        NopeButtonFinishPos = NopeButton.transform.position;
        NopeButtonStartPos = new Vector3(NopeButtonFinishPos.x, NopeButtonStartPos.y, NopeButtonFinishPos.z);
        NopeDoorClosedPos = NopeDoors.transform.position;
        NopeButton.transform.position = NopeButtonStartPos;
        // Likewise, the finish doors keep their scene x and z and take the inspector y as the open
        // target.
        FinishDoorsPos = new Vector3(FinishDoors.transform.position.x, FinishDoorsPos.y, FinishDoors.transform.position.z);

        MenuController.Instance.currentLevelIndex = 1;
        MenuController.Instance.currentZoneIndex = 0;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    public override void Start()
    {
        base.Start();
        OnContinueGameInit();
    }

    void OnContinueGameInit()
    {
        // The tab slides from the anchored position set in Awake.
        if(HUD_TaskTab != null)  LeanTween.move(HUD_TaskTab, new Vector3(50,-50), 0.25f).setEase(LeanTweenType.easeOutBack);

        introSoundSource.Play();
        LeanTween.move(NopeButton, NopeButtonFinishPos, 0.5f).setEase(LeanTweenType.easeOutBack).setDelay(0.5f);
        // The doors open after 0.25 s over 0.25 s and close again from 1 s; the level is marked
        // loaded only when closing completes.
        LeanTween.move(NopeDoors, NopeDoorOpenPos, 0.25f).setEase(LeanTweenType.easeInSine).setDelay(0.25f);
        LeanTween.move(NopeDoors, NopeDoorClosedPos, 0.25f).setEase(LeanTweenType.easeInSine).setDelay(1f).setOnComplete(()=>{
            GameLogic.Instance.LevelLoaded = true;
        });
    }

    public override void Update()
    {
        base.Update();        
    }

    public override void OnObjectHighlight(GameObject obj)
    {
        base.OnObjectHighlight(obj);

        // Only the first matching entry shows its indicator.
        foreach (var item in helpHighlights)
        {
            if(item.obj == obj){
                OnShowIndicator(item.type);
                break;
            }
        }
    }

    public override void OnObjectDehighlight(GameObject obj)
    {
        base.OnObjectDehighlight(obj);

        foreach (var item in helpHighlights)
        {
            if(item.obj == obj){
                OnHideIndicator(item.type);
                break;
            }
        }
    }

    public void OnShowIndicator(int type)
    {
        if(type == 0){ // Q
            LeanTween.cancel(indicatorQ);

            LeanTween.scale(indicatorQ, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutBack);
            // The indicator rises to y 4, then bounces between 3.2 and 4 through
            // OnIndicatorMoveBack while rocking back and forth, until cancelled.
            LeanTween.move(indicatorQ, new Vector3(-4.62f, 4f, -4.457f), 0.2f).setEase(LeanTweenType.easeOutSine)
                .setOnComplete(OnIndicatorMoveBack, new object[]{indicatorQ, new Vector3(-4.62f, 3.2f, -4.457f), new Vector3(-4.62f, 4f, -4.457f)});
                
            LeanTween.rotateLocal(indicatorQ, new Vector3(20,0,10), 1f).setEase(LeanTweenType.easeInOutSine)
                .setLoopPingPong();
        }else if(type == 1){ // E
            LeanTween.cancel(indicatorE);
            LeanTween.scale(indicatorE, Vector3.one, 0.2f).setEase(LeanTweenType.easeOutBack);
            LeanTween.move(indicatorE, new Vector3(6.78f, 3.2f, 2.86f), 0.2f).setEase(LeanTweenType.easeOutSine)
                .setOnComplete(OnIndicatorMoveBack, new object[]{indicatorE, new Vector3(6.78f, 2.2f, 2.86f), new Vector3(6.78f, 3.2f, 2.86f)});
                
            LeanTween.rotateLocal(indicatorE, new Vector3(20,0,-10), 1f).setEase(LeanTweenType.easeInOutSine)
                .setLoopPingPong();
        }
    }

    void OnIndicatorMoveBack(object args)
    {
        // Args hold the object, the next target and the other end. Each 0.5 s move swaps the two
        // ends for the next call (3.2, then 4, then 3.2), so the bounce never ends on its own.
        object[] bounceArgs = args as object[];
        LeanTween.move((GameObject)bounceArgs[0], (Vector3)bounceArgs[1], 0.5f).setEase(LeanTweenType.easeInOutSine)
                .setOnComplete(OnIndicatorMoveBack, new object[]{bounceArgs[0], bounceArgs[2], bounceArgs[1]});
    }

    public void OnHideIndicator(int type)
    {
        if(type == 0){ // Q
            // Cancelling stops the bounce chain and the rocking before the indicator shrinks to
            // zero and settles at its rest pose.
            LeanTween.cancel(indicatorQ);
            LeanTween.scale(indicatorQ, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInBack);
            LeanTween.move(indicatorQ, new Vector3(-4.62f, 3.17f, -4.457f), 0.2f).setEase(LeanTweenType.easeInOutSine);
            LeanTween.rotateLocal(indicatorQ, new Vector3(20,0,-10), 0.2f);
        }else if(type == 1){ // E
            LeanTween.cancel(indicatorE);
            LeanTween.scale(indicatorE, Vector3.zero, 0.2f).setEase(LeanTweenType.easeInBack);
            LeanTween.move(indicatorE, new Vector3(6.78f, 2f, 2.86f), 0.2f).setEase(LeanTweenType.easeInOutSine);
            LeanTween.rotateLocal(indicatorE, new Vector3(20,0,10), 0.2f);
        }
    }

    public override void OnObjectPickedUp(GameObject obj)
    {
        base.OnObjectPickedUp(obj);
        
        // All matching entries are removed, with i stepped back so the entry shifted into place is
        // not skipped; the object gets no hint afterwards.
        for (int i = 0; i < helpHighlights.Count; i++)
            if(helpHighlights[i].obj == obj){
                OnHideIndicator(helpHighlights[i].type);
                helpHighlights.RemoveAt(i);
                i--;
            }
    }

    public override void OnObjectActivated(GameObject obj)
    {
        base.OnObjectActivated(obj);

        // Same removal as on pickup.
        for (int i = 0; i < helpHighlights.Count; i++)
            if(helpHighlights[i].obj == obj){
                OnHideIndicator(helpHighlights[i].type);
                helpHighlights.RemoveAt(i);
                i--;
            }
    }

    void OnShowExit()
    {
        // The exit opens only once.
        if(didWeShowExit) return;

        didWeShowExit = true;
        LeanTween.moveLocal(FinishDoors, FinishDoorsPos, 1f).setEase(LeanTweenType.easeInSine);
        LeanTween.moveLocal(ExitSign, Vector3.zero, 0.5f).setEase(LeanTweenType.easeOutBack).setDelay(1f);
        AudioManager.instance.OnPlaySound(SoundType.DoorOpenA);
    }

    IEnumerator OnShowIntro()
    {
        // Wall lights come on from the third to the first, one second apart, and the first
        // flickers. The main lights then fade from black to white over 1 s, and setup continues
        // 0.25 s into the fade.
        yield return new WaitForSeconds(1f);

        WallLight_3.color = Color.white;

        yield return new WaitForSeconds(1f);

        WallLight_2.color = Color.white;

        yield return new WaitForSeconds(1f);

        WallLight_1.color = Color.white;

        yield return new WaitForSeconds(0.2f);

        WallLight_1.color = Color.black;

        yield return new WaitForSeconds(0.1f);

        WallLight_1.color = Color.white;

        yield return new WaitForSeconds(0.1f);

        WallLight_1.color = Color.black;

        yield return new WaitForSeconds(0.2f);

        WallLight_1.color = Color.white;

        yield return new WaitForSeconds(0.3f);

        LeanTween.value(gameObject, (Color color) => Light_1.color = Light_2.color = color, Color.black, Color.white, 1f).setEase(LeanTweenType.easeInOutSine);

        yield return new WaitForSeconds(0.25f);

        OnContinueGameInit();
    }
}
