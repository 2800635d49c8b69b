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
    /// <summary>
    /// Collects every line Engine writes during one test. xUnit makes a new instance for each test,
    /// so each test starts with an empty log.
    /// </summary>
    readonly List<string> log = new List<string>();
    public PropTests() { SceneKit.Fresh(); Engine.LogWritten += log.Add; }
    /// <summary>
    /// Runs after each test. It unhooks the log and fails the test if any line mentions an
    /// exception, which catches errors thrown during frames the test never asserted on.
    /// </summary>
    public void Dispose()
    {
        Engine.LogWritten -= log.Add;
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    /// <summary>
    /// Builds the collision a prop would receive. relativeVelocity is the impact speed, and the
    /// single contact names own as the part that was hit and by as the other collider.
    /// </summary>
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
        // Only the pane is a breakable part, with its crack and shards. Breaking lets the piece
        // loose and retags the robot inside, and hits from Player-tagged objects are ignored.
        box.Set("breakableItems", new List<BreakableBox.BreakableItem> { new BreakableBox.BreakableItem { gameObj = pane.gameObject, damageSprite = crack, particle = Parts.On<ParticleSystem>("Shards") } })
            .Set("itemsAfterBreak", new List<GameObject> { piece }).Set("boxInsideItems", new List<BreakableBox.InsideItem> { new BreakableBox.InsideItem { gameObj = robot, tagToSet = "Int_robot" } })
            .Set("ignoreCollisionList", new List<string> { "Player" }).Set("boxAudioSource", box.gameObject.AddComponent<AudioSource>())
            .Set("impactFrameSound", new AudioClip("frame", 0.3f)).Activate();
        Engine.Step();
        var ball = Parts.Item("Ball", new Vector3(0f, 3f, 0f));
        var player = Parts.Item("Player", new Vector3(0f, 3f, 0f), "Player");

        // At speed 40 the player's hit does nothing because its tag is ignored. The ball's hit on
        // the frame does nothing because the frame is not a breakable part.
        box.SendMessage("OnCollisionEnter", Hit(player, new Vector3(0f, 0f, 40f), pane));
        box.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 0f, 40f), frame));
        Assert.False(crack.activeSelf);
        // A speed of 12 only cracks the pane and the box keeps its Rigidbody; the next hit, at 18,
        // breaks it.
        box.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 0f, 12f), pane));
        Assert.True(crack.activeSelf);
        Assert.True(box.GetComponent<Rigidbody>() != null);
        box.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 0f, 18f), pane));
        // A frame runs so the destroyed pane reads as null. By then the box's own body is gone,
        // and the piece at x = 1 has its own Rigidbody of mass 3 moving along +x, away from the
        // box.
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
        // Only legB has a BreakCheck and an ExplosionFeedback. After the break the test expects
        // both to be removed and a Stick to be added to legB.
        legB.gameObject.AddComponent<BreakCheck>().Set("attachedJoint", jointB).Set("attachedExpFeedback", legB.gameObject.AddComponent<ExplosionFeedback>());
        desk.attachedJoints = new List<Joint> { jointA, jointB };
        desk.Activate();

        var light = Parts.Item("Cup", Vector3.up);
        var heavy = Parts.Item("Anvil", Vector3.up);
        // The anvil's 2.5 mass makes it the heavy load; the cup's mass is left unchanged.
        heavy.attachedRigidbody.mass = 2.5f;
        desk.SendMessage("OnTriggerEnter", light);
        // The anvil leaves again at once, and 1.2 seconds later legA is still untagged. A load
        // that has already gone does not break the desk.
        desk.SendMessage("OnTriggerEnter", heavy);
        desk.SendMessage("OnTriggerExit", heavy);
        Engine.RunSeconds(1.2f);
        Assert.Equal("Untagged", legA.tag);

        // More weight while the desk creaks does not hold it up.
        desk.SendMessage("OnTriggerEnter", heavy);
        Engine.RunSeconds(0.2f);
        desk.SendMessage("OnTriggerEnter", Parts.Item("Book", Vector3.up));
        Engine.RunSeconds(1f);
        // After the break legA is retagged Int_default and both joints are gone. legA is moving,
        // the break is logged and the desk script is disabled.
        Assert.Equal("Int_default", legA.tag);
        Assert.NotNull(legB.GetComponent<Stick>());
        Assert.True(legA.GetComponent<Joint>() == null && legB.GetComponent<Joint>() == null);
        Assert.True(legB.GetComponent<BreakCheck>() == null && legB.GetComponent<ExplosionFeedback>() == null);
        Assert.True(legA.attachedRigidbody.velocity.magnitude > 0f);
        Assert.Contains(log, l => l.Contains("[BREAK_ITEM]"));
        Assert.False(desk.enabled);
    }

    [Fact]
    public void SticksAndDummiesComeLooseOnlyFromOutsideHits()
    {
        var shelf = Parts.Go("Shelf");
        var group = Parts.Go("Group", default, shelf.transform);
        // The stick, the dummy and the sibling share one group under the shelf, and both props
        // start kinematic.
        var stick = SceneKit.Make<Stick>("Stick", group.transform);
        stick.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        stick.Activate();
        var dummy = SceneKit.Make<DummyItem>("Dummy", group.transform);
        dummy.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        dummy.Activate();
        var sibling = Parts.Go("Sibling", default, group.transform).AddComponent<BoxCollider>();
        var ball = Parts.Item("Ball", Vector3.up);

        // The sibling in the same group is ignored even at 20, and the ball's 10 is expected to be
        // just short of what frees the stick.
        stick.SendMessage("OnCollisionEnter", Hit(sibling, new Vector3(20f, 0f, 0f)));
        stick.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(10f, 0f, 0f)));
        dummy.SendMessage("OnCollisionEnter", Hit(sibling, new Vector3(20f, 0f, 0f)));
        Assert.True(stick.GetComponent<Rigidbody>().isKinematic && dummy.GetComponent<Rigidbody>().isKinematic);

        // A speed of 11 frees the stick: its body stops being kinematic and it moves up from the
        // group to the shelf. The dummy comes loose from the outside ball at only 0.5.
        stick.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(11f, 0f, 0f)));
        dummy.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0.5f, 0f, 0f)));
        Assert.False(stick.GetComponent<Rigidbody>().isKinematic);
        Assert.Same(shelf.transform, stick.transform.parent);
        Assert.False(dummy.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void ExplosionDamageDismantlesOnce()
    {
        int dismantled = 0;
        var hp = SceneKit.Make<ExplosionHP>();
        var parts = Parts.Go("Parts");
        parts.SetActive(false);
        // Ten points in all. The first 6 leaves 4 and the parts stay hidden, and the second 6
        // takes it to -2 and dismantles it. The third hit must not dismantle it again, so the
        // count stays 1.
        hp.Set("attachedCollider", hp.gameObject.AddComponent<BoxCollider>()).Set("totalHP", 10f).Set("partHolder", parts)
            .Set("audioSource", hp.gameObject.AddComponent<AudioSource>()).Set("callbackOnDismantle", Parts.Event(() => dismantled++)).Activate();
        hp.OnRemoveHP(6f);
        Assert.False(parts.activeSelf);
        hp.OnRemoveHP(6f);
        hp.OnRemoveHP(6f);
        Assert.Equal(1, dismantled);
        // Dismantling shows the parts and disables the collider, and after 2.1 seconds of frames
        // the AudioSource has been removed.
        Assert.True(parts.activeSelf && !hp.GetComponent<Collider>().enabled);
        Engine.RunSeconds(2.1f);
        Assert.True(hp.GetComponent<AudioSource>() == null);
    }

    // ---- J30 Doors ----
    [Fact]
    public void DoorsSlideOpenAndBackClosed()
    {
        var door = Parts.Go("Door", new Vector3(0f, 0f, 0f));
        var open = Parts.Go("OpenSpot", new Vector3(0f, 3f, 0f)).transform;
        // One door moves between y = 0 and the open spot at y = 3, with separate open and close
        // clips on one AudioSource.
        var logic = SceneKit.Make<DoorLogic_Move>().Set("listOfDoors", new List<DoorLogic_Move.DoorInfo> { new DoorLogic_Move.DoorInfo { doorObject = door, targetSpot = open } })
            .Set("audioSource", Parts.On<AudioSource>("DoorAudio")).Set("soundOpen", new AudioClip("open", 1f)).Set("soundClose", new AudioClip("close", 1f)).Activate();
        var audio = logic.Get<AudioSource>("audioSource");
        // Closing a door that is already closed plays nothing.
        logic.OnSetDoorState_Close();
        Assert.False(audio.isPlaying);
        logic.OnSetDoorState_Open();
        // After 0.15 seconds the door is partway, between 0.5 and 2.9, and the open clip is
        // loaded.
        Engine.RunSeconds(0.15f);
        Assert.InRange(door.transform.position.y, 0.5f, 2.9f);
        Assert.Equal("open", audio.clip.name);
        // 0.35 seconds is enough to return exactly to zero. OnSetDoorState(DoorState.OPEN) then
        // moves the door like OnSetDoorState_Open does, to y = 3 within three decimals.
        logic.OnSetDoorState_Close();
        Engine.RunSeconds(0.35f);
        Assert.Equal(Vector3.zero, door.transform.position);
        Assert.Equal("close", audio.clip.name);
        logic.OnSetDoorState(DoorState.OPEN);
        Engine.RunSeconds(0.35f);
        Assert.Equal(3f, door.transform.position.y, 3);
    }

    [Fact]
    public void ScaleDoorsGrowOpenAndShrinkBackToOne()
    {
        var holder = Parts.Go("Holder");
        var logic = SceneKit.Make<DoorLogic_Scale>()
            .Set("listOfDoors", new List<DoorLogic_Scale.DoorScale> { new DoorLogic_Scale.DoorScale { holder = holder, scaleVec = new Vector3(1f, 0.1f, 1f) } }).Activate();
        logic.OnSetDoorState_Open();
        Engine.RunSeconds(0.35f);
        Assert.Equal(0.1f, holder.transform.localScale.y, 3);
        logic.OnSetDoorState_Close();
        Engine.RunSeconds(0.35f);
        Assert.Equal(Vector3.one, holder.transform.localScale);
    }

    // ---- J31 Delivery zones ----
    TargetSpotControler Zone(out TargetSpot inner, out TargetSpot outer, out TargetSpotCounter counter, params Collider[] targets)
    {
        // Builds a delivery zone. The counter shows how many targets are still out, with the
        // completed sprite hidden until none are. inner marks the inside of the zone and outer its
        // edge, both report to the controller, and a frame runs before the zone is returned.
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
    public void ACrateThePlayerDropsInTheZoneCountsAfterTheCheckAndAPickUpCancelsIt()
    {
        Play.Level();
        var crateA = Play.Item<Collider>("CrateA", new Vector3(0f, 0.3f, 0.8f));
        var crateB = Parts.Item("CrateB", new Vector3(5f, 0f, 0f));
        // Both crates are targets, so the counter starts at "2" and is expected to drop to "1" and
        // then "0" as each one is counted.
        var zone = Zone(out var inner, out var outer, out var counter, crateA, crateB);
        var number = counter.Get<TextMeshPro>("numberCounter");
        Assert.Equal("2", number.text);

        // Carried over the edge into the zone: no check while it is in the hands.
        Play.Fetch();
        outer.SendMessage("OnTriggerEnter", crateA);
        inner.SendMessage("OnTriggerEnter", crateA);
        Engine.RunSeconds(0.6f);
        // The zone colour is compared as a Color32. The test expects this value while the crate is
        // inside but uncounted, and another once both crates are counted.
        Assert.Equal(new Color32(255, 25, 103, 255), (Color32)zone.zoneColor.material.color);
        outer.SendMessage("OnTriggerExit", crateA);
        Assert.False(counter.Get<bool>("waitingForInfo"));

        // The drop starts the check; picking the crate up again cancels it.
        SceneKit.Tap(KeyCode.Q);
        Assert.True(counter.Get<bool>("waitingForInfo"));
        Engine.RunSeconds(1f);
        Play.Fetch();
        Assert.False(counter.Get<bool>("waitingForInfo"));
        // The count stays "2" well past the check time, so the cancelled check never completes.
        // After the second drop it lands between 2.9 and 3.1 seconds.
        Engine.RunSeconds(3f);
        Assert.Equal("2", number.text);
        SceneKit.Tap(KeyCode.Q);
        Engine.RunSeconds(2.9f);
        Assert.Equal("2", number.text);
        Engine.RunSeconds(0.2f);
        Assert.Equal("1", number.text);

        // A crate pushed in is checked at once, but not while it still touches the edge.
        outer.SendMessage("OnTriggerEnter", crateB);
        // While crateB touches both triggers the count holds through 3.1 seconds. Once it leaves
        // the edge, the next 3.1 seconds are enough to count it.
        inner.SendMessage("OnTriggerEnter", crateB);
        Engine.RunSeconds(3.1f);
        Assert.Equal("1", number.text);
        outer.SendMessage("OnTriggerExit", crateB);
        Engine.RunSeconds(3.1f);
        Assert.Equal("0", number.text);
        // At zero the completed sprite shows, and 0.6 seconds later the zone has its done colour.
        Assert.True(counter.Get<SpriteRenderer>("completedSprite").gameObject.activeSelf);
        Engine.RunSeconds(0.6f);
        Assert.Equal(new Color32(47, 146, 0, 255), (Color32)zone.zoneColor.material.color);

        // A crate taken out again: the number comes back in place of the tick.
        inner.SendMessage("OnTriggerExit", crateB);
        // Leaving the inner trigger uncounts the crate within 0.3 seconds and puts the number back
        // at full scale.
        Engine.RunSeconds(0.3f);
        Assert.Equal("1", number.text);
        Assert.Equal(Vector3.one, number.transform.localScale);
        Assert.False(counter.Get<SpriteRenderer>("completedSprite").gameObject.activeSelf);
    }

    // ---- J32 Triggers ----
    DestroyInside Shredder(GameObject robot, Action robotLeft)
    {
        // The fail light starts off so the test can see it flash when something is shredded.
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
        // The crate enters twice; the robot, the bolt and the player's reach collider enter once
        // each.
        foreach (Collider c in new[] { robot, crate, crate, bolt, reach }) shredder.SendMessage("OnTriggerEnter", c);

        shredder.OnDestroyNotNeeded();
        // The logged amount of 2 matches the crate and the bolt, so the crate's second entry is
        // not counted again. The robot and the Player_Search collider are spared.
        Assert.Contains(log, l => l.Contains("[BlowItemsAny] & amount[2]"));
        Assert.True(shredder.failLight.enabled);
        // The light is on right after shredding and off again 0.5 seconds later.
        Engine.RunSeconds(0.5f);
        Assert.False(shredder.failLight.enabled);
        Assert.True(crate == null && bolt == null);
        Assert.True(robot != null && reach != null);
        // The robot leaving fires the robot callback exactly once.
        shredder.SendMessage("OnTriggerExit", robot);
        Assert.Equal(1, robotLeft);
    }

    [Fact]
    public void AnItemThatLeftByItsChildColliderIsSpared()
    {
        var shredder = Shredder(Parts.Go("Robot"), () => { });
        var crate = Crate("Crate");
        // The crate enters and leaves through its child collider, so nothing is inside when the
        // shredder runs. The crate survives and the light never comes on.
        shredder.SendMessage("OnTriggerEnter", crate);
        shredder.SendMessage("OnTriggerExit", crate);
        shredder.OnDestroyNotNeeded();
        Engine.RunSeconds(0.5f);
        Assert.True(crate != null);
        Assert.False(shredder.failLight.enabled);
    }

    [Fact]
    public void CTriggerFiltersTagsAndObjectsThenGoes()
    {
        var wanted = Parts.Item("Key", Vector3.zero, "Int_key");
        var stranger = Parts.Item("Stranger", Vector3.zero, "Int_box");
        var player = Parts.Item("Player", Vector3.zero, "Player");
        var entered = new List<GameObject>();
        var exits = 0;
        var trigger = SceneKit.Make<CTrigger>();
        trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        // Player is in both collideWithTags and ignoreTags, and on entry the ignore wins. The
        // Int_box stranger is in neither list, so only the key is reported.
        trigger.collideWithTags.Add("Int_key");
        trigger.collideWithTags.Add("Player");
        trigger.ignoreTags.Add("Player");
        trigger.onCallback = new UnityEvent();
        trigger.onCallbackObj = new GameObjectEvent();
        trigger.onCallbackObj.AddListener(entered.Add);
        trigger.Set("onCallbackExit", Parts.Event(() => exits++)).Set("onCallbackExitObj", new GameObjectEvent());
        trigger.canDestroyOnTrigger = false;
        trigger.Activate();
        foreach (var c in new[] { player, stranger, wanted }) trigger.SendMessage("OnTriggerEnter", c);
        Assert.Equal(new List<GameObject> { wanted.gameObject }, entered);
        // The test expects exits to pass the tag filter differently from entries: the stranger
        // gives no exit callback, but the ignored player does.
        trigger.SendMessage("OnTriggerExit", stranger);
        Assert.Equal(0, exits);
        trigger.SendMessage("OnTriggerExit", player);
        Assert.Equal(1, exits);

        // With canDestroyOnTrigger set, the next accepted entry disables the collider at once. The
        // object is gone after one frame, since Unity destroys objects at the end of the frame.
        trigger.canDestroyOnTrigger = true;
        trigger.SendMessage("OnTriggerEnter", wanted);
        Assert.False(trigger.GetComponent<Collider>().enabled);
        Engine.Step();
        Assert.True(trigger == null);
    }

    [Fact]
    public void CTriggerSpecIgnoresWhatWasInsideAtTheStart()
    {
        var resting = Crate("Resting");
        var thrown = Crate("Thrown");
        var other = Parts.Item("Ball", Vector3.zero, "Int_ball");
        var seen = new List<GameObject>();
        var enter = new GameObjectEvent();
        enter.AddListener(seen.Add);
        var spec = SceneKit.Make<CTriggerSpec>().Set("acceptOnlyTags", new List<string> { "Int_box" }).Set("onCallbackObj", enter)
            .Set("onCallback", new UnityEvent()).Set("ignoreAwakeObjects", true).Activate();
        // resting enters before two frames run, so it counts as already inside and is ignored when
        // it enters again later.
        spec.SendMessage("OnTriggerEnter", resting);
        Engine.Run(2);
        foreach (var c in new[] { resting, thrown, other }) spec.SendMessage("OnTriggerEnter", c);
        // The ball fails the Int_box filter, so only thrown is reported. It is reported as the
        // GameObject of its attachedRigidbody, the parent "Thrown", not as its child collider's
        // object.
        Assert.Equal(new List<GameObject> { thrown.attachedRigidbody.gameObject }, seen);

        // With ignoreHasRigidbody the colliders' own objects are kept, one without a body too.
        var shelf = Parts.On<BoxCollider>("Shelf");
        seen.Clear();
        var byCollider = SceneKit.Make<CTriggerSpec>().Set("onCallbackObj", enter).Set("onCallback", new UnityEvent())
            .Set("ignoreAwakeObjects", true).Set("ignoreHasRigidbody", true).Activate();
        // Without acceptOnlyTags every tag passes. resting and the shelf, which has no Rigidbody,
        // are inside at the start and are ignored later, while thrown is reported as its
        // collider's own child object.
        foreach (var c in new[] { resting, shelf }) byCollider.SendMessage("OnTriggerEnter", c);
        Engine.Run(2);
        foreach (var c in new[] { resting, shelf, thrown }) byCollider.SendMessage("OnTriggerEnter", c);
        Assert.Equal(new List<GameObject> { thrown.gameObject }, seen);
    }

    [Fact]
    public void CColliderNeedsAHardEnoughImpact()
    {
        var freed = Parts.Item("Shelf", Vector3.zero).attachedRigidbody;
        freed.isKinematic = true;
        int hits = 0;
        var axis = new List<float>();
        var col = SceneKit.Make<CCollider>();
        col.onCallback = Parts.Event(() => hits++);
        col.onCallbackFloat = new FloatObjectEvent();
        col.onCallbackFloat.AddListener((go, v) => axis.Add(v));
        // With a threshold of 4, the test expects the sideways 1.9 hit to fall short and the
        // upward 2.1 hit to count. The counted hit calls onCallbackFloat with 0 and makes the
        // listed kinematic body dynamic.
        col.impactForceReq = 4f;
        col.ShowAdvanced = true;
        col.features.kinematicObjects.Add(freed);
        col.Activate();
        var ball = Parts.Item("Ball", Vector3.up);
        col.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(1.9f, 0f, 0f)));
        Assert.Equal(0, hits);
        Assert.True(freed.isKinematic);
        col.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0f, 2.1f, 0f)));
        Assert.Equal(1, hits);
        Assert.Equal(new List<float> { 0f }, axis);
        Assert.False(freed.isKinematic);

        // Without a threshold a player always counts, anything else needs some speed.
        col.impactForceReq = 0f;
        // The ball's 0.2 hit adds nothing and the player's zero-speed contact adds one, bringing
        // hits to 2.
        col.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(0.2f, 0f, 0f)));
        col.SendMessage("OnCollisionEnter", Hit(Parts.Item("Player", Vector3.up, "Player"), Vector3.zero));
        Assert.Equal(2, hits);

        // With an axis left out, a hard hit from the negative side counts as well.
        col.impactForceReq = 4f;
        col.countImpactX = false;
        col.SendMessage("OnCollisionEnter", Hit(ball, new Vector3(9f, -5f, -5f)));
        Assert.Equal(3, hits);
    }

    [Fact]
    public void RelaysPassWhatEntersAndLeaves()
    {
        var ball = Parts.Item("Ball", Vector3.zero);
        var flags = new List<bool>();
        var flag = SceneKit.Make<CFlag>();
        // Only listed objects count, so Other is ignored; the ball gives true on entry and false
        // on exit.
        flag.interactObjects.Add(ball.gameObject);
        flag.callback = new CFlag.BoolEvent();
        flag.callback.AddListener(flags.Add);
        flag.Activate();
        flag.SendMessage("OnTriggerEnter", Parts.On<BoxCollider>("Other"));
        flag.SendMessage("OnTriggerEnter", ball);
        flag.SendMessage("OnTriggerExit", ball);
        Assert.Equal(new List<bool> { true, false }, flags);

        // SafePullCheck keeps track of which colliders are inside, adding them on entry and
        // dropping them on exit.
        var pull = SceneKit.Make<SafePullCheck>().Activate();
        pull.SendMessage("OnTriggerEnter", ball);
        Assert.True(pull.doesContainCollider(ball));
        pull.SendMessage("OnTriggerExit", ball);
        Assert.False(pull.doesContainCollider(ball));

        CTriggerSimple from = null;
        var simpleEvent = new ColliderEvent();
        // CTriggerSimple passes the collider and itself, so a listener can tell which trigger
        // fired.
        simpleEvent.AddListener((c, t) => from = t);
        var simple = SceneKit.Make<CTriggerSimple>().Set("onCallbackObj", simpleEvent).Set("onCallbackExitObj", new ColliderEvent()).Activate();
        simple.SendMessage("OnTriggerEnter", ball);
        Assert.Same(simple, from);

        var hits = new List<Collision>();
        var collider = SceneKit.Make<CColliderSimple>();
        collider.onCallbackEvent = new CollisionEvent();
        collider.onCallbackEvent.AddListener(hits.Add);
        // CColliderSimple hands its listeners the very Collision object it received.
        var hit = Hit(ball, Vector3.zero);
        collider.Activate().SendMessage("OnCollisionEnter", hit);
        Assert.Same(hit, Assert.Single(hits));
    }

    [Fact]
    public void CFadeFadesOutAndBackIn()
    {
        var wall = Parts.Mesh(Parts.Go("Wall"));
        var fade = SceneKit.Make<CFade>();
        fade.fadeObject = wall.gameObject;
        // Alpha 0.8 and smoothness 0.3 are the values checked again after OnFadeIn.
        fade.mat_alpha = 0.8f;
        fade.mat_metallic = 0.5f;
        fade.mat_smooth = 0.3f;
        fade.Activate();
        fade.OnFadeOut();
        Engine.RunSeconds(0.4f);
        // At 0.4 seconds alpha is about half of 0.8; by 0.9 seconds it is 0, and _Metallic is 0 as
        // well.
        Assert.InRange(wall.sharedMaterial.color.a, 0.35f, 0.45f);
        Engine.RunSeconds(0.5f);
        Assert.Equal(0f, wall.sharedMaterial.color.a);
        Assert.Equal(0f, wall.sharedMaterial.GetFloat("_Metallic"));
        fade.OnFadeIn();
        // Fading in for 0.9 seconds brings alpha back to exactly 0.8 and _Glossiness to
        // mat_smooth, 0.3.
        Engine.RunSeconds(0.9f);
        Assert.Equal(0.8f, wall.sharedMaterial.color.a);
        Assert.Equal(0.3f, wall.sharedMaterial.GetFloat("_Glossiness"));
    }

    // ---- J33 Screens and props ----
    [Fact]
    public void TheTutorialScreenTypesItsLinesUntilAHardHit()
    {
        Parts.Localisation();
        var player = Parts.Player();
        var lcd = SceneKit.Make<DisplayLCD>();
        // The screen is the second of two materials; its emission colour is checked after the hard
        // hit.
        var screen = Parts.Mesh(lcd.gameObject, 2).sharedMaterials[1];
        lcd.LCDText = Parts.On<TextMeshPro>("Text");
        lcd.Activate();
        Engine.RunSeconds(3.2f);
        Assert.Equal(LocalizationManager.OnGetValue("SCENE_1"), lcd.LCDText.text);
        // After 3.2 seconds the first line is in the text but only 1 to 5 characters are visible,
        // so lines are typed out gradually.
        Assert.InRange(lcd.LCDText.maxVisibleCharacters, 1, 5);

        // Three lines typed, then it waits for a jump inside its field.
        Engine.RunSeconds(15f);
        Assert.EndsWith(LocalizationManager.OnGetValue("SCENE_3"), lcd.LCDText.text);
        // A jump outside the field does not advance past the third line. Once the player is in the
        // field, the same jump flag moves it on to SCENE_4 within three frames.
        player.Set("charJump", true);
        Engine.Run(3);
        Assert.EndsWith(LocalizationManager.OnGetValue("SCENE_3"), lcd.LCDText.text);
        lcd.OnPlayerEnterField(true);
        Engine.Run(3);
        Assert.EndsWith(LocalizationManager.OnGetValue("SCENE_4"), lcd.LCDText.text);

        var ball = Parts.Item("Ball", Vector3.up);
        // A hit at 10 leaves the text in place. One at 14 clears it and turns the screen's
        // emission black, and the screen stays blank for the next 10 seconds.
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

    [Fact]
    public void AHeldButtonSlidesTheMachineWithinItsLimits()
    {
        var body = Parts.Go("Body");
        // The body may move from x = -1 to x = 1.5; the test reads the texture offsets of the
        // three renderers.
        var machine = SceneKit.Make<MovableMachine>().Set("moveBody", body.transform).Set("minX", -1f).Set("maxX", 1.5f)
            .Set("meshRendererLeft", Parts.Mesh(Parts.Go("Left"))).Set("meshRendererRight", Parts.Mesh(Parts.Go("Right")))
            .Set("meshRendererCenter", Parts.Mesh(Parts.Go("Center"))).Activate();
        var button = SceneKit.Make<GameButton>();
        button.onCallbackHold = new UnityEvent();
        button.onCallbackHold.AddListener(machine.OnMoveX_Positive);
        button.Activate();
        Engine.Step();
        // Sixty held frames move the body only partway, short of the 1.5 limit.
        for (int i = 0; i < 60; i++) { button.InteractHold(); Engine.Step(); }
        button.StopInteract();
        float held = body.transform.localPosition.x;
        Assert.InRange(held, 0.1f, 1.4f);
        Assert.Equal(new Vector2(0f, 0.5f), machine.Get<MeshRenderer>("meshRendererLeft").material.mainTextureOffset);
        // After release the body keeps moving and the left offset returns to zero. Ten seconds
        // later it rests exactly at the 1.5 limit instead of passing it.
        Engine.RunSeconds(1f);
        Assert.True(body.transform.localPosition.x > held);
        Assert.Equal(Vector2.zero, machine.Get<MeshRenderer>("meshRendererLeft").material.mainTextureOffset);
        Engine.RunSeconds(10f);
        Assert.Equal(1.5f, body.transform.localPosition.x);
    }

    [Fact]
    public void ABrokenTapeHangsOnASpringAndRingsOnce()
    {
        var holder = SceneKit.Make<TapeHolder>();
        var lines = Parts.Go("Lines");
        Parts.Go("L1", default, lines.transform).AddComponent<LineRenderer>();
        holder.Set("lineRenderHolder", lines.transform).Set("audioSource", holder.gameObject.AddComponent<AudioSource>())
            .Set("listOfClips", new List<AudioClip> { new AudioClip("rip", 1f) }).Activate();
        var back = SceneKit.Make<Tape>("Back");
        back.gameObject.AddComponent<SpringJoint>();
        back.Activate();
        var anchor = Parts.Item("Anchor", new Vector3(0f, 2f, 0f)).transform;
        var tape = SceneKit.Make<Tape>("Tape").Set("connectionBack", back).Set("tapeHolder", holder).Set("lineRenderer", Parts.Line("TapeLine"));
        tape.transform.position = new Vector3(1f, 0f, 0f);
        tape.lineRenderTarget = anchor;
        // OnJointBreak is sent the way physics would send it, with 100 as the break force.
        tape.Activate().SendMessage("OnJointBreak", 100f);

        // After the break the tape hangs on a new SpringJoint to the anchor's body, with
        // maxDistance 0.5. The back tape's line target moves to the tape's position, x = 1, and
        // its spring connects to the body on that target.
        var spring = tape.GetComponent<SpringJoint>();
        Assert.Same(anchor.GetComponent<Rigidbody>(), spring.connectedBody);
        Assert.Equal(0.5f, spring.maxDistance);
        Assert.Equal(new Vector3(1f, 0f, 0f), back.lineRenderTarget.position);
        Assert.Same(back.lineRenderTarget.GetComponent<Rigidbody>(), back.GetComponent<SpringJoint>().connectedBody);
        // The holder's first line gets 3 cap vertices and its clip plays. Three frames later the
        // tape's line ends at the anchor, (0, 2, 0).
        Assert.Equal(3, lines.transform.GetChild(0).GetComponent<LineRenderer>().numCapVertices);
        Assert.True(holder.Get<AudioSource>("audioSource").isPlaying);
        Engine.Run(3);
        Assert.Equal(new Vector3(0f, 2f, 0f), tape.Get<LineRenderer>("lineRenderer").GetPosition(1));
    }

    [Fact]
    public void AMadKeyboardGoesBlackThenShowsItsMessage()
    {
        var kb = SceneKit.Make<PCKeyboard>();
        var text = Parts.On<TextMeshProUGUI>("Text");
        text.transform.SetParent(Parts.Go("Screen").transform);
        // The materials are built with a null shader; only their texture offsets are read.
        kb.Set("keyboardMat", new Material((Shader)null)).Set("screenMat", new Material((Shader)null)).Set("screenText", text)
            .Set("possibleImages", new List<Vector2> { new Vector2(0f, 0.1f), new Vector2(0f, 0.2f) })
            .Set("lineImages", new List<Vector2> { new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.2f) }).Activate();
        Engine.Step();
        kb.madAction = true;
        // madAction hides the screen's parent within two frames. It also gives the keyboard
        // texture an x offset of 0.5, an x that only the lineImages entries have.
        Engine.Run(2);
        Assert.False(text.transform.parent.gameObject.activeSelf);
        Assert.Equal(0.5f, kb.Get<Material>("keyboardMat").mainTextureOffset.x);
        // After 4 seconds madAction is off again, the screen shows "Hello" and its texture offset
        // has been set.
        Engine.RunSeconds(4f);
        Assert.False(kb.madAction);
        Assert.Equal("Hello", text.text);
        Assert.Equal(new Vector2(0f, 0.75f), kb.Get<Material>("screenMat").mainTextureOffset);
    }

    [Fact]
    public void TheFireBaseFlickersFromItsOwnScaleOnTheGradient()
    {
        var fire = SceneKit.Make<FireSpot>();
        var fireBase = Parts.Go("Base", default, fire.transform);
        fireBase.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        fire.fireBase = fireBase.transform;
        fire.fireBaseSprite = fireBase.AddComponent<SpriteRenderer>();
        fire.fireParticles = fireBase.AddComponent<ParticleSystem>();
        fire.grad = new Gradient();
        fire.grad.SetKeys(new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.yellow, 1f) }, new[] { new GradientAlphaKey(1f, 0f) });
        fire.Activate();
        // For 120 frames the x scale stays within 0.1 of its starting 0.5.
        for (int i = 0; i < 120; i++)
        {
            Engine.Step();
            Assert.InRange(fireBase.transform.localScale.x, 0.4f, 0.6f);
        }
        Assert.True(fire.fireParticles.isPlaying);
        // Both gradient keys, red and yellow, have a blue of 0, so any colour taken from this
        // gradient keeps blue at 0; the check allows one decimal.
        Assert.Equal(0f, fire.fireBaseSprite.color.b, 1);
    }

    [Fact]
    public void AJumpBoardCreaksOncePerFlex()
    {
        var board = SceneKit.Make<JumpBoard>();
        board.gameObject.AddComponent<Rigidbody>();
        var hinge = board.gameObject.AddComponent<HingeJoint>();
        // With a forward axis the board flexes by rotating around z, which is what Bend does.
        hinge.axis = Vector3.forward;
        var audio = board.gameObject.AddComponent<AudioSource>();
        board.Set("boardJoint", hinge).Set("audioSource", audio).Set("listOfClips", new List<AudioClip> { new AudioClip("creak", 0.2f) }).Activate();
        Engine.Run(2);
        void Bend(float z) { board.transform.rotation = Quaternion.Euler(0f, 0f, z); Engine.Run(2); }
        // Bent to -7 degrees the board is silent, and at -10 it creaks. The 0.2 second clip has
        // ended after 0.5 seconds, and only going back to 0 and bending to -10 again plays it a
        // second time.
        Bend(-7f);
        Assert.False(audio.isPlaying);
        Bend(-10f);
        Assert.True(audio.isPlaying);
        Engine.RunSeconds(0.5f);
        Assert.False(audio.isPlaying);
        Bend(0f);
        Bend(-10f);
        Assert.True(audio.isPlaying);
    }

    [Fact]
    public void AColourChangeFadesOnlyItsOwnMaterialFromWhereItIs()
    {
        var change = SceneKit.Make<MaterialColorChange>();
        var lamp = Parts.Mesh(Parts.Go("Lamp", default, change.transform), 2);
        var twin = Parts.Go("Twin").AddComponent<MeshRenderer>();
        // twin shares the lamp's material array, so a write to the shared material would change
        // twin too; it is expected to stay white.
        twin.sharedMaterials = lamp.sharedMaterials;
        change.Set("listOfColors", new List<Color> { Color.red, Color.green }).Set("materialIndex", 1).Activate();
        // The change is started through an event, the way a scene would call it.
        Parts.Event(() => change.OnChangeColor(1)).Invoke();
        Engine.RunSeconds(0.5f);
        Assert.Equal(Color.white, twin.sharedMaterials[1].color);

        // A change mid-fade starts from the blend (0.5, 1, 0.5) reached so far.
        change.OnChangeColor(0);
        // The blend is (0.5, 1, 0.5) heading for red (1, 0, 0). Halfway, after another 0.5
        // seconds, r = 0.5 + 0.5 × 0.5 = 0.75 and b = 0.5 − 0.5 × 0.5 = 0.25, and 0.6 seconds more
        // end exactly on red.
        Engine.RunSeconds(0.5f);
        Assert.Equal(0.75f, lamp.materials[1].color.r, 2);
        Assert.Equal(0.25f, lamp.materials[1].color.b, 2);
        Engine.RunSeconds(0.6f);
        Assert.Equal(Color.red, lamp.materials[1].color);
    }

    [Fact]
    public void ThePointerOverTheHelpAreaShowsTheLevelHintsOnlyOnTheLevelScreen()
    {
        MenuScene.Start();
        var levels = MenuScene.main.ZoneLevelController;
        // The area is 50 by 50 at (100, 100), so the pointer at (110, 110) falls inside it and
        // (500, 500) outside.
        var area = MenuScene.UI("HelpArea").GetComponent<RectTransform>();
        area.position = new Vector3(100f, 100f, 0f);
        area.sizeDelta = new Vector2(50f, 50f);
        var helper = SceneKit.Make<MouseHelperLevel>();
        helper.levelHolder = levels;
        helper.rectHolder = area;
        helper.Activate();
        Input.MoveMouse(new Vector3(110f, 110f, 0f));
        Engine.Step();
        // On the main menu the pointer inside the area shows nothing. Two Returns reach level
        // select, where the same pointer shows the hints.
        Assert.False(levels.isHelperTasksVisible);
        MenuScene.Tap(KeyCode.Return);
        MenuScene.Tap(KeyCode.Return);
        Assert.Equal(menuStep.LevelSelect, MenuController.Instance.currentMenuStep);
        Assert.True(levels.isHelperTasksVisible);

        // Moving the pointer out of the area hides the hints.
        Input.MoveMouse(new Vector3(500f, 500f, 0f));
        Engine.Step();
        Assert.False(levels.isHelperTasksVisible);
        // Hints opened by the keyboard stay while the pointer is elsewhere.
        MenuScene.Tap(KeyCode.RightArrow);
        Engine.Run(5);
        Assert.True(levels.isHelperTasksVisible);
    }
}
