// Tests of the tutorials (J18): the first level's key prompts and its pick and throw hints, and a
// level's own tutorial step through Level_Base and Level_Tutorial, each learned once.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    /// <summary>
    /// Releases keys so that none stays held from an earlier test.
    /// </summary>
    public TutorialTests() { SceneKit.Fresh(); Input.ReleaseAllKeys(); }

    /// <summary>The bubble's prompt with its hint text.</summary>
    static TutorialActionButton Bubble(Transform parent)
    {
        TutorialActionButton prompt = Play.Prompt(parent, "Dynamic");
        var hint = Play.Child<TutorialActionHint>(prompt.transform, "Hint");
        hint.Set("textNoShadow", Play.Child<TextMeshPro>(hint.transform, "Text")).Set("textShadow", Play.Child<TextMeshPro>(hint.transform, "Shadow"));
        return prompt.Set("hintHolder", hint);
    }

    static void Hint(string key, TutorialActionButton bubble) => Assert.Equal(LocalizationManager.OnGetValue(key), bubble.GetComponentInChildren<TextMeshPro>().text);

    /// <summary>The reach loses the item and finds it again, as a step away and back does.</summary>
    static void ReHighlight(string item)
    {
        Collider c = GameObject.Find(item).GetComponent<Collider>();
        // A frame passes between exit and enter so that each is handled on its own. The 0.8 s wait
        // gives the bubble time to show.
        Play.player.gameObject.SendMessage("OnTriggerExit", c);
        Engine.Step();
        Play.player.gameObject.SendMessage("OnTriggerEnter", c);
        Engine.RunSeconds(0.8f);
    }

    [Fact]
    public void TheFirstLevelPromptsEachKeyThenTeachesPickAndThrowOnce()
    {
        Play.Level(SceneKit.Make<HookLevel>());
        var tutorial = SceneKit.Make<Level_00_Tutorial>("Tutorial");
        GameObject follow = Play.Child<Transform>(tutorial.transform, "FollowKey").gameObject;
        // canRemoveByInput lets the key press finish the prompt. The axis sign picks the
        // direction: W is +1 vertical and A is -1 horizontal.
        TutorialActionButton Key(KeyFunction key, float axis) => Play.Prompt(tutorial.transform, key.ToString(), key).Set("actionAxisValue", axis).Set("canRemoveByInput", true);
        TutorialActionButton forward = Key(KeyFunction.MoveVertical, 1f), left = Key(KeyFunction.MoveHorizontal, -1f), jump = Key(KeyFunction.Jump, 0f);
        TutorialActionButton bubble = Bubble(follow.transform);
        tutorial.Set("followKey", follow).Set("tutorialActionDynamic", bubble).Set("tutorialActionList", new List<TutorialActionButton> { forward, left, jump }).Activate();

        tutorial.OnShowTutorialStep(Level_00_Tutorial.TutorialStep.BasicMovement);
        Engine.RunSeconds(0.5f);
        // The BasicMovement step shows only the two move prompts, not jump.
        Assert.True(forward.isActive && left.isActive && !jump.isActive);
        Assert.Equal("W A", Play.KeyText(forward) + " " + Play.KeyText(left));
        Play.Hold(KeyCode.W, 3);
        Assert.True(forward.isCompleted && !left.isCompleted);
        Input.ReleaseKey(KeyCode.W);
        Play.Hold(KeyCode.A, 3);
        Input.ReleaseKey(KeyCode.A);
        Assert.True(left.isCompleted);

        // Items give no hint before the jump is done.
        Play.Item<Transform>("Ball", new Vector3(0f, 0.3f, 0.8f));
        tutorial.OnTriggerStep(1);
        Engine.RunSeconds(0.4f);
        // The bubble stays hidden while the jump is unfinished, even with the ball in reach.
        Assert.Equal(Vector3.zero, follow.transform.localScale);
        SceneKit.Tap(KeyCode.Space);
        Assert.True(jump.isCompleted);
        tutorial.OnTriggerStep(2);

        ReHighlight("Ball");
        Assert.Equal(Vector3.one, follow.transform.localScale);
        Assert.Equal("Q", Play.KeyText(bubble));
        Hint("PICK_BALL_UP", bubble);
        // The bubble follows the player's position.
        Assert.Equal(Play.player.transform.position, follow.transform.position);
        SceneKit.Tap(KeyCode.Q);
        Engine.RunSeconds(0.8f);
        Assert.Equal(Vector3.one, follow.transform.localScale);
        Hint("THROW_BALL_AWAY", bubble);
        // A long hold of Q throws the ball and finishes the throw hint.
        Play.Hold(KeyCode.Q, 30);
        Input.ReleaseKey(KeyCode.Q);
        Engine.RunSeconds(0.5f);
        // Both learned: the next pick shows nothing.
        SceneKit.Tap(KeyCode.Q);
        Engine.RunSeconds(0.8f);
        Assert.Equal(Vector3.zero, follow.transform.localScale);
    }

    [Fact]
    public void ALevelStepHintsOnceUnlockedAndTheActionTeachesIt()
    {
        var level = SceneKit.Make<HookLevel>();
        Play.Level(level);
        var tutorial = SceneKit.Make<Level_Tutorial>("LevelTutorial");
        GameObject holder = Play.Child<Transform>(tutorial.transform, "Holder").gameObject;
        TutorialActionButton bubble = Bubble(holder.transform);
        tutorial.Set("holder", holder).Set("tutorialActionDynamic", bubble).Activate();
        var button = Play.Item<GameButton>("RobotButton", new Vector3(0f, 0.3f, 0.8f));
        level.Set("listOfTutorialSteps", new List<TutorialObject> { new TutorialObject { highlightObject = button.gameObject,
            stepToLearn = TutorialStepToLearn.RobotFirstInteract, hintString = "HINT_ROBOT", keyToDoAction = KeyFunction.Activate, stepAction = TutorialActionType.Activate } });
        // Steps that are only listed, and not yet enabled, show no bubble.
        Engine.RunSeconds(0.5f);
        Assert.Equal(Vector3.zero, holder.transform.localScale);

        level.OnEnableTutorial(TutorialStepToLearn.RobotFirstInteract);
        Engine.RunSeconds(0.4f);
        Assert.Equal(Vector3.one, holder.transform.localScale);
        Assert.Equal("E", Play.KeyText(bubble));
        Hint("HINT_ROBOT", bubble);
        SceneKit.Tap(KeyCode.E);
        Engine.RunSeconds(0.4f);
        Assert.Equal(Vector3.zero, holder.transform.localScale);
        // The step has been learned once, so coming back to the button shows nothing.
        ReHighlight("RobotButton");
        Assert.Equal(Vector3.zero, holder.transform.localScale);
    }
}
