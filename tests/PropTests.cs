// Props (issue 12, J29-J33): breakables, doors, delivery zones, triggers, screens and props. Collisions
// and triggers are sent as a scene sends them (the physics stand-in sends none).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class PropTests : IDisposable
{
    readonly List<string> log = new List<string>();
    public PropTests() { SceneKit.Fresh(); Engine.LogWritten += log.Add; }
    public void Dispose()
    {
        Engine.LogWritten -= log.Add;
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    static Collision Hit(Collider by, Vector3 velocity, Collider own = null) =>
        new Collision { collider = by, relativeVelocity = velocity, contacts = new[] { new ContactPoint { thisCollider = own, otherCollider = by } } };

    // ---- J29 Breakables ----
    [Fact]
    public void HitsCrackAPaneThenBreakTheGlassBox()
    {
        var box = SceneKit.Make<BreakableBox>("GlassBox");
        box.gameObject.AddComponent<Rigidbody>();
        var pane = Parts.Go("Pane", default, box.transform).AddComponent<BoxCollider>();
        var crack = Parts.Go("Crack");
        crack.SetActive(false);
        var frame = Parts.Go("Frame", default, box.transform).AddComponent<BoxCollider>();
        var piece = Parts.Go("Piece", new Vector3(1f, 0f, 0f), box.transform);
        var robot = Parts.Go("Robot");
        box.Set("breakableItems", new List<BreakableBox.BreakableItem> { new BreakableBox.BreakableItem { gameObj = pane.gameObject, damageSprite = crack, particle = Parts.On<ParticleSystem>("Shards") } })
            .Set("itemsAfterBreak", new List<GameObject> { piece }).Set("boxInsideItems", new List<BreakableBox.InsideItem> { new BreakableBox.InsideItem { gameObj = robot, tagToSet = "Int_robot" } })
            .Set("ignoreCollisionList", new List<string> { "Player" }).Set("boxAudioSource", box.gameObject.AddComponent<AudioSource>())
            .Set("impactFrameSound", new AudioClip("frame", 0.3f)).Activate();
        Engine.Step();
        var ball = Parts.Item("Ball", new Vector3(0f, 3f, 0f));
        var player = Parts.Item("Player", new Vector3(0f, 3f, 0f), "Player");

        box.SendMessage("OnCollisionEnter", Hit(player, new Vector3(0f, 0f, 40f), pane));
        box.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 0f, 40f), frame));
        Assert.False(crack.activeSelf);
        box.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 0f, 12f), pane));
        Assert.True(crack.activeSelf);
        Assert.True(box.GetComponent<Rigidbody>() != null);
        box.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 0f, 18f), pane));
        Engine.Step();
        Assert.True(pane == null);
        Assert.True(box.GetComponent<Rigidbody>() == null);
        Assert.Equal(3f, piece.GetComponent<Rigidbody>().mass);
        Assert.True(piece.GetComponent<Rigidbody>().velocity.x > 0f);
        Assert.Equal("Int_robot", robot.tag);
    }

    [Fact]
    public void AHeavyLoadBreaksTheDeskIntoLooseLegs()
    {
        Parts.Tasks();
        var desk = SceneKit.Make<DeskTop>();
        desk.breakSound = desk.gameObject.AddComponent<AudioSource>();
        var legA = Parts.Item("LegA", new Vector3(-1f, -1f, 0f));
        var legB = Parts.Item("LegB", new Vector3(1f, -1f, 0f));
        var jointA = legA.gameObject.AddComponent<FixedJoint>();
        var jointB = legB.gameObject.AddComponent<FixedJoint>();
        legB.gameObject.AddComponent<BreakCheck>().Set("attachedJoint", jointB).Set("attachedExpFeedback", legB.gameObject.AddComponent<ExplosionFeedback>());
        desk.attachedJoints = new List<Joint> { jointA, jointB };
        desk.Activate();

        var light = Parts.Item("Cup", Vector3.up);
        var heavy = Parts.Item("Anvil", Vector3.up);
        heavy.attachedRigidbody.mass = 2.5f;
        desk.SendMessage("OnTriggerEnter", light);
        desk.SendMessage("OnTriggerEnter", heavy);
        desk.SendMessage("OnTriggerExit", heavy);
        Engine.RunSeconds(1.2f);
        Assert.Equal("Untagged", legA.tag);

        // More weight while the desk creaks does not hold it up.
        desk.SendMessage("OnTriggerEnter", heavy);
        Engine.RunSeconds(0.2f);
        desk.SendMessage("OnTriggerEnter", Parts.Item("Book", Vector3.up));
        Engine.RunSeconds(1f);
        Assert.Equal("Int_default", legA.tag);
        Assert.NotNull(legB.GetComponent<Stick>());
        Assert.True(legA.GetComponent<Joint>() == null && legB.GetComponent<Joint>() == null);
        Assert.True(legB.GetComponent<BreakCheck>() == null && legB.GetComponent<ExplosionFeedback>() == null);
        Assert.True(legA.attachedRigidbody.velocity.magnitude > 0f);
        Assert.Contains(log, l => l.Contains("[BREAK_ITEM]"));
        Assert.False(desk.enabled);
    }

    // ---- J30 Doors ----
    [Fact]
    public void DoorsSlideOpenAndBackClosed()
    {
        var door = Parts.Go("Door", new Vector3(0f, 0f, 0f));
        var open = Parts.Go("OpenSpot", new Vector3(0f, 3f, 0f)).transform;
        var logic = SceneKit.Make<DoorLogic_Move>().Set("listOfDoors", new List<DoorLogic_Move.DoorInfo> { new DoorLogic_Move.DoorInfo { doorObject = door, targetSpot = open } })
            .Set("audioSource", Parts.On<AudioSource>("DoorAudio")).Set("soundOpen", new AudioClip("open", 1f)).Set("soundClose", new AudioClip("close", 1f)).Activate();
        var audio = logic.Get<AudioSource>("audioSource");
        logic.OnSetDoorState_Close();
        Assert.False(audio.isPlaying);
        logic.OnSetDoorState_Open();
        Engine.RunSeconds(0.15f);
        Assert.Equal("open", audio.clip.name);
        logic.OnSetDoorState_Close();
        Engine.RunSeconds(0.35f);
        Assert.Equal(Vector3.zero, door.transform.position);
        logic.OnSetDoorState(DoorState.OPEN);
        Engine.RunSeconds(0.35f);
        Assert.Equal(3f, door.transform.position.y, 3);
    }

    // ---- J31 Delivery zones ----
    TargetSpotControler Zone(out TargetSpot inner, out TargetSpot outer, out TargetSpotCounter counter, params Collider[] targets)
    {
        counter = SceneKit.Make<TargetSpotCounter>().Set("numberCounter", Parts.On<TextMeshPro>("Number"))
            .Set("waitSprite", Parts.On<SpriteRenderer>("Wait")).Set("completedSprite", Parts.On<SpriteRenderer>("Done")).Activate();
        counter.Get<SpriteRenderer>("completedSprite").gameObject.SetActive(false);
        var zone = SceneKit.Make<TargetSpotControler>();
        zone.zoneColor = Parts.Mesh(zone.gameObject);
        zone.placeInZone.AddRange(targets);
        zone.targetCounter = counter;
        inner = Parts.Go("Inner", default, zone.transform).AddComponent<TargetSpot>();
        inner.insidePart = true;
        inner.controller = zone;
        outer = Parts.Go("Outer", default, zone.transform).AddComponent<TargetSpot>();
        outer.controller = zone;
        zone.Activate();
        Engine.Step();
        return zone;
    }

    [Fact]
    public void DeliveredItemsCompleteTheZoneAfterTheDropCheck()
    {
        var crate = Parts.Item("Crate", Vector3.zero);
        var other = Parts.Item("Other", Vector3.zero);
        var zone = Zone(out var inner, out var outer, out var counter, crate);
        var number = counter.Get<TextMeshPro>("numberCounter");
        Assert.Equal("1", number.text);

        outer.SendMessage("OnTriggerEnter", other);
        inner.SendMessage("OnTriggerEnter", other);
        outer.SendMessage("OnTriggerEnter", crate);
        inner.SendMessage("OnTriggerEnter", crate);
        Engine.RunSeconds(0.6f);
        Assert.Equal(new Color32(255, 25, 103, 255), (Color32)zone.zoneColor.material.color);
        outer.SendMessage("OnTriggerExit", crate);

        // The player's drop starts the check: the counter waits 3 s, then counts.
        zone.OnStartCheck();
        Assert.True(counter.Get<bool>("waitingForInfo"));
        Engine.RunSeconds(2.9f);
        Assert.Equal("1", number.text);
        Engine.RunSeconds(0.2f);
        Assert.Equal("0", number.text);
        Assert.False(counter.Get<bool>("waitingForInfo"));
        Assert.True(counter.Get<SpriteRenderer>("completedSprite").gameObject.activeSelf);
        Engine.RunSeconds(0.6f);
        Assert.Equal(new Color32(47, 146, 0, 255), (Color32)zone.zoneColor.material.color);
    }

    [Fact]
    public void APickUpCancelsTheCheckAndEndsItsWait()
    {
        var crate = Parts.Item("Crate", Vector3.zero);
        var zone = Zone(out var inner, out var outer, out var counter, crate);
        inner.SendMessage("OnTriggerEnter", crate);
        zone.OnStartCheck();
        Engine.RunSeconds(1f);
        zone.DidPickUpTarget(crate.gameObject);
        Assert.False(counter.Get<bool>("waitingForInfo"));
        Engine.RunSeconds(3f);
        Assert.Equal("1", counter.Get<TextMeshPro>("numberCounter").text);

        // An item still touching the outer trigger is not counted.
        outer.SendMessage("OnTriggerEnter", crate);
        zone.OnStartCheck();
        Engine.RunSeconds(3.1f);
        Assert.Equal("1", counter.Get<TextMeshPro>("numberCounter").text);
        Assert.False(counter.Get<bool>("waitingForInfo"));
    }

    // ---- J32 Triggers ----
    DestroyInside Shredder(GameObject robot, Action robotLeft)
    {
        var light = Parts.On<Light>("FailLight");
        light.enabled = false;
        var shredder = SceneKit.Make<DestroyInside>();
        shredder.dontDestroy = robot;
        shredder.failParticle = Parts.On<ParticleSystem>("Fail");
        shredder.failLight = light;
        shredder.failSound = shredder.gameObject.AddComponent<AudioSource>();
        shredder.onRemoveDontDestroyCallback = Parts.Event(robotLeft);
        shredder.onRemoveDontDestroyCallbackObj = new GameObjectEvent();
        return shredder.Activate();
    }
    static Collider Crate(string name)
    {
        var crate = Parts.Go(name);
        crate.tag = "Int_box";
        crate.AddComponent<Rigidbody>();
        return Parts.Go("Mesh", default, crate.transform).AddComponent<BoxCollider>();
    }

    [Fact]
    public void TheShredderDestroysWhatIsInside()
    {
        Parts.Tasks();
        int robotLeft = 0;
        var robot = Parts.Item("Robot", Vector3.zero, "Int_robot");
        var shredder = Shredder(robot.gameObject, () => robotLeft++);
        var crate = Crate("Crate");
        var bolt = Parts.On<BoxCollider>("Bolt");
        bolt.tag = "Int_bolt";
        var reach = Parts.On<SphereCollider>("Reach");
        reach.tag = "Player_Search";
        foreach (Collider c in new[] { robot, crate, crate, bolt, reach }) shredder.SendMessage("OnTriggerEnter", c);

        shredder.OnDestroyNotNeeded();
        Assert.Contains(log, l => l.Contains("[BlowItemsAny] & amount[2]"));
        Assert.True(shredder.failLight.enabled);
        Engine.RunSeconds(0.5f);
        Assert.False(shredder.failLight.enabled);
        Assert.True(crate == null && bolt == null);
        Assert.True(robot != null && reach != null);
        shredder.SendMessage("OnTriggerExit", robot);
        Assert.Equal(1, robotLeft);
    }

    [Fact]
    public void AnItemThatLeftByItsChildColliderIsSpared()
    {
        var shredder = Shredder(Parts.Go("Robot"), () => { });
        var crate = Crate("Crate");
        shredder.SendMessage("OnTriggerEnter", crate);
        shredder.SendMessage("OnTriggerExit", crate);
        shredder.OnDestroyNotNeeded();
        Engine.RunSeconds(0.5f);
        Assert.True(crate != null);
        Assert.False(shredder.failLight.enabled);
    }

    // ---- J33 Screens and props ----
    [Fact]
    public void TheTutorialScreenTypesItsLinesUntilAHardHit()
    {
        Parts.Localisation();
        var player = Parts.Player();
        var lcd = SceneKit.Make<DisplayLCD>();
        var screen = Parts.Mesh(lcd.gameObject, 2).sharedMaterials[1];
        lcd.LCDText = Parts.On<TextMeshPro>("Text");
        lcd.Activate();
        Engine.RunSeconds(3.2f);
        Assert.Equal(LocalizationManager.OnGetValue("SCENE_1"), lcd.LCDText.text);
        Assert.InRange(lcd.LCDText.maxVisibleCharacters, 1, 5);

        // Three lines typed, then it waits for a jump inside its field.
        Engine.RunSeconds(15f);
        Assert.EndsWith(LocalizationManager.OnGetValue("SCENE_3"), lcd.LCDText.text);
        player.Set("charJump", true);
        Engine.Run(3);
        Assert.EndsWith(LocalizationManager.OnGetValue("SCENE_3"), lcd.LCDText.text);
        lcd.OnPlayerEnterField(true);
        Engine.Run(3);
        Assert.EndsWith(LocalizationManager.OnGetValue("SCENE_4"), lcd.LCDText.text);

        var ball = Parts.Item("Ball", Vector3.up);
        lcd.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(10f, 0f, 0f)));
        Engine.RunSeconds(0.5f);
        Assert.NotEqual("", lcd.LCDText.text);
        lcd.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(14f, 0f, 0f)));
        Engine.RunSeconds(0.7f);
        Assert.Equal("", lcd.LCDText.text);
        Assert.Equal(new Color(0f, 0f, 0f), screen.GetColor("_EmissionColor"));
        Engine.RunSeconds(10f);
        Assert.Equal("", lcd.LCDText.text);
    }

}
