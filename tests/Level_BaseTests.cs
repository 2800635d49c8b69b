// Tests of the merged Level_Base (issue 4): a level's Awake restores the home robot and applies the
// sky settings, its Start sets the menu step; BreakableItem breaks on a hit with a matching tag.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

/// <summary>
/// Tests of the shared level base class, with helpers that LevelScene reuses to build the menu and
/// the progress keeper.
/// </summary>
public class Level_BaseTests
{
    public Level_BaseTests()
    {
        // Every test starts from a fresh scene with input enabled.
        SceneKit.Fresh();
        GameLogic.IsInputEnabled = true;
    }

    /// <summary>The menu at a zone and level, with its sky list and the outfit a level refreshes.</summary>
    internal static MenuController Menu(int zone, int level, params SkySettings[] skies)
    {
        SceneKit.Make<InputController>().Activate();
        // The sky list copies the params array, so calling Menu with no skies gives an empty list.
        var menu = SceneKit.Make<MenuController>().Set("listOfSkySettings", new List<SkySettings>(skies));
        menu.currentZoneIndex = zone;
        menu.currentLevelIndex = level;
        // The outfit is a child of the menu and is activated before the menu itself.
        SceneKit.Make<PlayerOutfit>("Outfit", menu.transform)
            .Set("RobotHead", new GameObject("RobotHead")).Set("PumkinHead", new GameObject("PumkinHead")).Activate();
        return menu.Activate();
    }

    /// <summary>The progress keeper with the home robot (its save button) and the game-info object.</summary>
    internal static GameProgress Progress(out GameObject saveButton, out GameObject gameInfo)
    {
        var home = SceneKit.Make<RobotHome>();
        // A Rigidbody goes on the home robot because the first test checks that the level turns
        // its gravity off.
        home.gameObject.AddComponent<Rigidbody>();
        saveButton = new GameObject("SaveButton");
        saveButton.AddComponent<BoxCollider>();
        home.Set("saveRobotButton", saveButton).Activate();
        gameInfo = new GameObject("GameInfo");
        // The progress keeper holds the game-info object and the home robot, which the level reads
        // in its Awake.
        var progress = SceneKit.Make<GameProgress>().Set("gameInfo", gameInfo);
        progress.robotHomeRef = home;
        return progress.Activate();
    }

    static BackgroundController Background(out Light light, out Light point)
    {
        light = new GameObject("SkyLight").AddComponent<Light>();
        point = new GameObject("PointLight").AddComponent<Light>();
        return SceneKit.Make<BackgroundController>().Set("skyLight", light).Set("skyPointLight", point).Activate();
    }

    [Fact]
    public void ALevelAppliesItsSkyHidesTheSaveButtonAndStartsGamePlay()
    {
        // The sky entry is for zone 0, level 2, the same place the menu is set to on the next
        // line, so this entry applies.
        var sky = new SkySettings { zoneID = 0, levelID = 2, skyLightColor = Color.red, skyPointColor = Color.green,
            skyAmbientColor = Color.blue, skyPointIntensity = 2.5f, skyAmbientIntensity = 0.4f };
        MenuController menu = Menu(0, 2, sky);
        GameProgress progress = Progress(out GameObject saveButton, out GameObject gameInfo);
        Background(out Light light, out Light point);
        Engine.Step();
        // Entry 0 is marked saved after one step has run. The saved flag is what turns the save
        // button's box off below.
        progress.listOfLevels[0].isRobotSaved = true;

        // The assertions that follow run before any further step. They check what the level's
        // Awake has already applied.
        Level_Base level = SceneKit.Make<Level_02_>().Activate();

        Assert.Same(level, Level_Base.Instance);
        Assert.False(progress.robotHomeRef.GetComponent<Rigidbody>().useGravity);
        Assert.False(saveButton.activeSelf);
        Assert.False(saveButton.GetComponent<BoxCollider>().enabled, "a robot is saved, so the button's box is off");
        Assert.True(gameInfo != null, "the game info stays outside level 0 of zone 0");
        Assert.Equal(Color.red, light.color);
        Assert.Equal(Color.green, point.color);
        Assert.Equal(2.5f, point.intensity);
        Assert.Equal(Color.blue, RenderSettings.ambientLight);
        Assert.Equal(0.4f, RenderSettings.ambientIntensity);
        // Start has not run yet, so the menu step is not GamePlay yet.
        Assert.NotEqual(menuStep.GamePlay, menu.currentMenuStep);

        Engine.Step();
        Assert.Equal(menuStep.GamePlay, menu.currentMenuStep);
        // After the step, the last analytics event is LevelStarted with ID 2, the menu's level
        // index.
        Assert.Equal("LevelStarted", GameAnalytics.Instance.trackedEvents[^1].Key);
        Assert.Equal(2, GameAnalytics.Instance.trackedEvents[^1].Value["ID"]);
    }

    [Fact]
    public void TheFirstLevelRemovesTheGameInfoAndALevelWithoutSkyKeepsTheLights()
    {
        // The menu is at level 0, but the only sky entry is for level 2. No entry matches, so the
        // light keeps its default white.
        Menu(0, 0, new SkySettings { zoneID = 0, levelID = 2, skyLightColor = Color.red });
        Progress(out GameObject saveButton, out GameObject gameInfo);
        Background(out Light light, out Light point);
        Engine.Step();

        SceneKit.Make<Level_02_>().Activate();
        Engine.Step();

        // A destroyed Unity object compares equal to null only through Unity's overloaded ==,
        // which is why Assert.True is used here instead of Assert.Null.
        Assert.True(gameInfo == null, "robot (0,1) is not saved, so the info goes");
        Assert.False(saveButton.activeSelf);
        // No robot is saved, so the box stays enabled even though the button object is hidden.
        Assert.True(saveButton.GetComponent<BoxCollider>().enabled, "no robot saved yet");
        Assert.Equal(Color.white, light.color);
    }

    [Fact]
    public void ABreakableItemBreaksOnAHitWithAMatchingTag()
    {
        // The player stays inactive: the item asks it only to ignore its triggers.
        var player = SceneKit.Make<PlayerMovement>("Player");
        SceneKit.Make<GameLogic>().Set("mainPlayer", player).Activate();

        var item = SceneKit.Make<BreakableItem>("Vase");
        var whole = new GameObject("Whole");
        var parts = new GameObject("Parts");
        parts.SetActive(false);
        int breaks = 0;
        item.OnBreakCallback = new UnityEvent();
        item.OnBreakCallback.AddListener(() => breaks++);
        // The one damage rule: the item breaks on tag Ball at a force of 3.
        item.Set("listOfDamageItems", new List<ItemBreakData> { new ItemBreakData { breakTag = "Ball", breakForce = 3f } })
            .Set("bodyCollider", item.gameObject.AddComponent<BoxCollider>())
            .Set("bodyRB", item.gameObject.AddComponent<Rigidbody>())
            .Set("holderBase", whole).Set("holderParts", parts).Activate();

        // Builds a collision against a new tagged body moving at the given velocity; the relative
        // velocity is the same vector.
        Collision Hit(string tag, Vector3 velocity)
        {
            var go = new GameObject(tag) { tag = tag };
            go.AddComponent<Rigidbody>().velocity = velocity;
            return new Collision { collider = go.AddComponent<SphereCollider>(), relativeVelocity = velocity };
        }

        // Box at speed 6 has the wrong tag, and Ball at speed 1 is below 3. Neither hit breaks the
        // item.
        item.SendMessage("OnCollisionEnter", Hit("Box", new Vector3(6f, 0f, 0f)));
        item.SendMessage("OnCollisionEnter", Hit("Ball", new Vector3(1f, 0f, 0f)));
        Assert.True(whole.activeSelf, "another tag, or too slow a ball, leaves the item whole");
        Assert.Equal(0, breaks);

        Collision ball = Hit("Ball", new Vector3(5f, 0f, 0f));
        item.SendMessage("OnCollisionEnter", ball);
        // Unity removes destroyed components at the end of a frame, so the removed body is checked
        // after a step.
        Engine.Step();
        Assert.False(whole.activeSelf);
        Assert.True(parts.activeSelf);
        Assert.Equal(1, breaks);
        Assert.True(item.GetComponent<Rigidbody>() == null, "the whole item's body goes");
        // The ball came in at +5 on x and now moves at -5, to three decimal places.
        Assert.Equal(-5f, ball.rigidbody.velocity.x, 3);
    }
}
