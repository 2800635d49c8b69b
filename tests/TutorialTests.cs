// Tests of the tutorials (J18): the first level's key prompts and its pick and throw hints, and a
// level's own tutorial steps through Level_Base and Level_Tutorial, each learned once.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    public TutorialTests()
    {
        SceneKit.Fresh();
        Input.ReleaseAllKeys();
    }

    /// <summary>A prompt with a hint text above it, as the bubble that follows the player holds.</summary>
    static TutorialActionButton Bubble(Transform parent)
    {
        TutorialActionButton prompt = Play.Prompt(parent, "Dynamic");
        var hint = Play.Child<TutorialActionHint>(prompt.transform, "Hint");
        hint.Set("textNoShadow", Play.Child<TextMeshPro>(hint.transform, "Text")).Set("textShadow", Play.Child<TextMeshPro>(hint.transform, "Shadow"));
        return prompt.Set("hintHolder", hint);
    }

    static string HintText(TutorialActionButton prompt) => prompt.GetComponentInChildren<TextMeshPro>().text;

    [Fact]
    public void TheFirstLevelPromptsEachKeyThenTeachesPickAndThrowOnce()
    {
        Play.Level(SceneKit.Make<HookLevel>());
        var tutorial = SceneKit.Make<Level_00_Tutorial>("Tutorial");
        var followKey = Play.Child<Transform>(tutorial.transform, "FollowKey").gameObject;
        TutorialActionButton Key(string n, KeyFunction key, float axis) => Play.Prompt(tutorial.transform, n, key).Set("actionAxisValue", axis).Set("canRemoveByInput", true);
        TutorialActionButton forward = Key("Forward", KeyFunction.MoveVertical, 1f), left = Key("Left", KeyFunction.MoveHorizontal, -1f), jump = Key("Jump", KeyFunction.Jump, 0f);
        TutorialActionButton bubble = Bubble(followKey.transform);
        tutorial.Set("followKey", followKey).Set("tutorialActionDynamic", bubble)
            .Set("tutorialActionList", new List<TutorialActionButton> { forward, left, jump }).Activate();

        tutorial.OnShowTutorialStep(Level_00_Tutorial.TutorialStep.BasicMovement);
        Engine.RunSeconds(0.5f);
        Assert.True(forward.isActive && left.isActive && !jump.isActive);
        Assert.Equal("W", Play.KeyText(forward));
        Assert.Equal("A", Play.KeyText(left));
        Play.Hold(KeyCode.W, 3);
        Assert.True(forward.isCompleted && !left.isCompleted);
        Input.ReleaseKey(KeyCode.W);
        Play.Hold(KeyCode.A, 3);
        Input.ReleaseKey(KeyCode.A);
        Assert.True(left.isCompleted);

        Play.Item<Transform>("Ball", new Vector3(0f, 0.3f, 0.8f));
        Engine.Step();
        Assert.Equal(Vector3.zero, followKey.transform.localScale);
        tutorial.OnTriggerStep(1);
        Engine.RunSeconds(0.4f);
        SceneKit.Tap(KeyCode.Space);
        Assert.True(jump.isCompleted);
        tutorial.OnTriggerStep(2);

        Engine.RunSeconds(1f);
        ReHighlight(GameObject.Find("Ball").GetComponent<Collider>());
        Engine.RunSeconds(0.8f);
        Assert.Equal(Vector3.one, followKey.transform.localScale);
        Assert.Equal("Q", Play.KeyText(bubble));
        Assert.Equal(LocalizationManager.OnGetValue("PICK_BALL_UP"), HintText(bubble));
        Engine.Run(3);
        Assert.Equal(Play.player.transform.position, followKey.transform.position);

        SceneKit.Tap(KeyCode.Q);
        Engine.RunSeconds(0.8f);
        Assert.Equal(Vector3.one, followKey.transform.localScale);
        Assert.Equal(LocalizationManager.OnGetValue("THROW_BALL_AWAY"), HintText(bubble));
        Play.Hold(KeyCode.Q, 30);
        Input.ReleaseKey(KeyCode.Q);
        Engine.RunSeconds(0.5f);

        SceneKit.Tap(KeyCode.Q);
        Engine.RunSeconds(0.8f);
        Assert.Equal(Vector3.zero, followKey.transform.localScale);
    }

    /// <summary>The reach forgets the ball and finds it again, as stepping away and back does.</summary>
    static void ReHighlight(Collider ball)
    {
        Play.player.gameObject.SendMessage("OnTriggerExit", ball);
        Engine.Step();
        Play.player.gameObject.SendMessage("OnTriggerEnter", ball);
        Engine.Step();
    }

    [Fact]
    public void ALevelStepHintsOnceUnlockedAndTheActionTeachesIt()
    {
        var level = SceneKit.Make<HookLevel>();
        Play.Level(level);
        var tutorial = SceneKit.Make<Level_Tutorial>("LevelTutorial");
        var holder = Play.Child<Transform>(tutorial.transform, "Holder").gameObject;
        TutorialActionButton bubble = Bubble(holder.transform);
        tutorial.Set("holder", holder).Set("tutorialActionDynamic", bubble).Activate();

        var robotButton = Play.Item<GameButton>("RobotButton", new Vector3(0f, 0.3f, 0.8f));
        level.Set("listOfTutorialSteps", new List<TutorialObject> { new TutorialObject
        {
            highlightObject = robotButton.gameObject, stepToLearn = TutorialStepToLearn.RobotFirstInteract,
            hintString = "HINT_ROBOT", keyToDoAction = KeyFunction.Activate, stepAction = TutorialActionType.Activate
        } });
        Engine.RunSeconds(0.5f);
        Assert.Equal(Vector3.zero, holder.transform.localScale);

        level.OnEnableTutorial(TutorialStepToLearn.RobotFirstInteract);
        Engine.RunSeconds(0.4f);
        Assert.Equal(Vector3.one, holder.transform.localScale);
        Assert.Equal("E", Play.KeyText(bubble));
        Assert.Equal(LocalizationManager.OnGetValue("HINT_ROBOT"), HintText(bubble));

        SceneKit.Tap(KeyCode.E);
        Engine.RunSeconds(0.4f);
        Assert.Equal(Vector3.zero, holder.transform.localScale);
        ReHighlight(robotButton.GetComponent<Collider>());
        Engine.RunSeconds(0.4f);
        Assert.Equal(Vector3.zero, holder.transform.localScale);
    }
}
