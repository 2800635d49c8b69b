// Puzzles (issue 12, J22-J28): chips, card station, TV code and teleport, PC power, pressure machine,
// floor maze and converter, laser pipes. The physics stand-in sends no trigger or collision messages
// and moves no body, so a test sends what a scene would and places the items itself.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Builds small puzzle scenes and drives them through time to check what each puzzle does. Parts
/// holds the shared factories: bare objects, meshes with named material slots, events that count
/// calls, two-point lines, sprites, gravity-free physics items, and the player, localisation and
/// task singletons. Each PuzzleTests case starts from SceneKit.Fresh, sets private fields by name
/// with Set, and calls Activate. It then advances frames or seconds with Engine.Step, Run or
/// RunSeconds and sends trigger, joint and hit calls itself. Every log line is gathered while a
/// test runs, and Dispose fails the test if any line mentions an exception.
/// </summary>
static class Parts
{
    /// <summary>
    /// Parenting with worldPositionStays false and then assigning position makes pos a world
    /// position even under a parent; a parent at x 5 and pos (6,0,0) leave a local x of 1.
    /// </summary>
    public static GameObject Go(string name, Vector3 pos = default, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = pos;
        return go;
    }
    public static T On<T>(string name, Vector3 pos = default) where T : Component => Go(name, pos).AddComponent<T>();
    /// <summary>
    /// Each slot gets its own material named after the object plus its index, so a three-slot
    /// "Machine" holds Machine0 to Machine2, and a test can read or rename one slot through
    /// sharedMaterials.
    /// </summary>
    public static MeshRenderer Mesh(GameObject go, int slots = 1)
    {
        var r = go.AddComponent<MeshRenderer>();
        var m = new Material[slots];
        for (int i = 0; i < slots; i++) m[i] = new Material((Shader)null) { name = go.name + i };
        r.sharedMaterials = m;
        return r;
    }
    /// <summary>
    /// Wrapping the action lets a test count how often a component invokes the event it was given.
    /// </summary>
    public static UnityEvent Event(Action a) { var e = new UnityEvent(); e.AddListener(() => a()); return e; }
    /// <summary>
    /// Two positions are set up front, so tests can read GetPosition(0) and GetPosition(1) for the
    /// start and end of a beam or cable.
    /// </summary>
    public static LineRenderer Line(string name) { var l = On<LineRenderer>(name); l.positionCount = 2; return l; }
    /// <summary>
    /// Each sprite is a separate object named icon0, icon1 and so on, so a list of n gives n
    /// distinct icons.
    /// </summary>
    public static List<Sprite> Sprites(int n) { var l = new List<Sprite>(); for (int i = 0; i < n; i++) l.Add(new Sprite { name = "icon" + i }); return l; }
    /// <summary>A body with a box collider, at pos.</summary>
    public static Collider Item(string name, Vector3 pos, string tag = "Untagged")
    {
        // The tag is set before the body and collider are added, and tests pass tags such as
        // Int_metal or Int_box to select how a puzzle treats the item.
        var go = Go(name, pos);
        go.tag = tag;
        // With gravity off an item stays where it was placed until a puzzle sets its velocity; the
        // returned collider reaches the body through attachedRigidbody.
        go.AddComponent<Rigidbody>().useGravity = false;
        return go.AddComponent<BoxCollider>();
    }
    /// <summary>The main player (kept inactive: only its hand and events are asked) and GameLogic holding it.</summary>
    public static PlayerMovement Player()
    {
        var p = SceneKit.Make<PlayerMovement>("Player");
        // The player is set on GameLogic before Activate, so whatever runs on activation already
        // sees mainPlayer.
        SceneKit.Make<GameLogic>().Set("mainPlayer", p).Activate();
        return p;
    }
    /// <summary>The kept LocalizationManager with a font for each style in English.</summary>
    public static void Localisation()
    {
        var eng = new LocalizationManager.LanguageSettings { lang = "ENG" };
        // One font entry for every LanguageFontStyle value means a lookup of any style finds an
        // English entry.
        foreach (LanguageFontStyle style in Enum.GetValues(typeof(LanguageFontStyle)))
            eng.listOfData.Add(new LocalizationManager.LanguageFontSettings { fontStyle = style });
        SceneKit.Make<LocalizationManager>().Set("fontSettings", new List<LocalizationManager.LanguageSettings> { eng }).Activate();
    }
    public static void Tasks()
    {
        // TestLevel is activated before TaskController, and taskTabVisible starts true.
        SceneKit.Make<TestLevel>().Activate();
        SceneKit.Make<TaskController>().Set("taskTabVisible", true).Activate();
    }
}

/// <summary>
/// xUnit builds a new instance for each test, so every test gets a fresh scene and its own log.
/// </summary>
public class PuzzleTests : IDisposable
{
    readonly List<string> log = new List<string>();
    /// <summary>
    /// Subscribing log.Add collects each log line written during the test, including those written
    /// by puzzle code.
    /// </summary>
    public PuzzleTests() { SceneKit.Fresh(); Engine.LogWritten += log.Add; }
    public void Dispose()
    {
        // The handler is detached before the assertion, so a failing check still leaves no
        // listener feeding this list.
        Engine.LogWritten -= log.Add;
        // Any log line containing "Exception" fails the test, even when every assertion in it
        // passed.
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    // ---- J22 Chips ----
    static ChipConnection Socket(string name, Vector3 pos)
    {
        var s = SceneKit.Make<ChipConnection>(name);
        s.transform.position = pos;
        // The collider is a trigger so that the OnTriggerEnter messages sent by Insert fit how a
        // socket is entered.
        s.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        s.Set("particleSystemHolder", Parts.On<ParticleSystem>("Sparks"))
            .Set("spriteCorrect", Parts.Go("Ok")).Set("spriteWrong", Parts.Go("Bad")).Set("spriteWait", Parts.Go("Wait"));
        return s.Activate();
    }
    static ChipLED Chip(string name)
    {
        var led = SceneKit.Make<ChipLED>(name);
        // A drag of 0.5 is the resting value; the wrong-chip test expects it raised to 10 while
        // held and 0.5 again once the chip is let go.
        led.gameObject.AddComponent<Rigidbody>().drag = 0.5f;
        led.gameObject.AddComponent<BoxCollider>();
        Parts.Mesh(led.gameObject, 2);
        return led.Set("listOfColors", new List<Color> { Color.red, Color.green }).Activate();
    }
    static void Insert(ChipConnection s, ChipLED chip)
    {
        // The chip is moved onto the socket before the message is sent, so any distance check made
        // in the handler sees a distance of zero.
        chip.transform.position = s.transform.position;
        s.gameObject.SendMessage("OnTriggerEnter", chip.GetComponent<Collider>());
    }
    /// <summary>
    /// Two sockets four units apart, two chips, four hint and four wall sprites, and an activation
    /// event that runs the given counter.
    /// </summary>
    ChipManager Chips(out ChipConnection a, out ChipConnection b, out ChipLED chipA, out ChipLED chipB, Action opened)
    {
        Parts.Player();
        a = Socket("SocketA", Vector3.zero);
        b = Socket("SocketB", new Vector3(4f, 0f, 0f));
        chipA = Chip("chipA");
        chipB = Chip("chipB");
        return SceneKit.Make<ChipManager>()
            .Set("listOfChipHolders", new List<ChipConnection> { a, b }).Set("listOfChipItems", new List<ChipLED> { chipA, chipB })
            .Set("listOfVisualSpriteRenders", new List<SpriteRenderer> { Parts.On<SpriteRenderer>("Hint") }).Set("listOfVisualSprites", Parts.Sprites(4))
            .Set("listOfWallRenderSprites", new List<SpriteRenderer> { Parts.On<SpriteRenderer>("WallA"), Parts.On<SpriteRenderer>("WallB") })
            .Set("listOfWallVisualSprites", Parts.Sprites(4)).Set("callbackOnActivation", Parts.Event(opened)).Activate();
    }

    [Fact]
    public void ChipsInTheirSocketsOpenTheMachine()
    {
        int opened = 0;
        var mgr = Chips(out var a, out var b, out var chipA, out var chipB, () => opened++);
        // Each socket's correctItemName is read only after activation, and the two must differ so
        // that each chip has exactly one right socket.
        Assert.NotEqual(a.correctItemName, b.correctItemName);
        Insert(a, a.correctItemName == "chipA" ? chipA : chipB);
        Insert(b, b.correctItemName == "chipA" ? chipA : chipB);
        // Two frames pass so that the insertions settle before the machine is asked to activate.
        Engine.Run(2);
        mgr.OnActivateTarget();
        // Three seconds cover the activation sequence before the open count and both correct
        // sprites are checked.
        Engine.RunSeconds(3f);
        Assert.Equal(1, opened);
        Assert.True(a.Get<GameObject>("spriteCorrect").activeSelf && b.Get<GameObject>("spriteCorrect").activeSelf);
    }

    [Fact]
    public void WrongChipsFailAndAFarChipIsLetGo()
    {
        int opened = 0;
        var mgr = Chips(out var a, out var b, out var chipA, out var chipB, () => opened++);
        // Each socket receives the chip meant for the other one.
        Insert(a, a.correctItemName == "chipA" ? chipB : chipA);
        Insert(b, b.correctItemName == "chipA" ? chipB : chipA);
        // No frame has run yet, so the drag of 10 must be set while the trigger is handled.
        Assert.Equal(10f, chipA.GetComponent<Rigidbody>().drag);
        mgr.OnActivateTarget();
        // Two activations in a row still open nothing, because both sockets hold the wrong chip.
        mgr.OnActivateTarget();
        Engine.RunSeconds(3f);
        Assert.Equal(0, opened);
        Assert.True(a.Get<GameObject>("spriteWrong").activeSelf);

        // Past 1.5 from its socket a chip is let go, its drag restored.
        ChipConnection holder = chipA.activeConnection;
        // Two units above the socket is past the 1.5 release distance, so within three frames the
        // chip loses its connection.
        chipA.transform.position = holder.transform.position + new Vector3(0f, 2f, 0f);
        Engine.Run(3);
        Assert.Null(chipA.activeConnection);
        Assert.Equal(0.5f, chipA.GetComponent<Rigidbody>().drag);
        Assert.True(holder.Get<GameObject>("spriteWait").activeSelf);
    }

    // ---- J23 Card station ----
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WrongCardsReopenTheDoorsAndRightOnesOpenTheExit(bool withSignal)
    {
        // A GameCamera is present for the card station to find.
        SceneKit.Make<GameCamera>().Activate();
        int completed = 0;
        var rec = SceneKit.Make<Reciever>();
        var go = rec.gameObject;
        // One AudioSource serves all four sound fields and one clip serves both results, since
        // only timing and state are checked.
        rec.itemClouseSound = rec.itemOpenSound = rec.exitSound = rec.exitBeamSound = go.AddComponent<AudioSource>();
        rec.combinationWrong = rec.combinationCorrect = new AudioClip("beep", 1f);
        foreach (string card in new[] { "cardRed", "cardBlue" })
            rec.possibleItems.Add(new Reciever.CardItems { value = card, mat = new Material((Shader)null) });
        // Two slots at x 0 and 3, each with a check box of half size 0.5 on every layer (~0), and
        // doors 5 units above and below.
        for (int i = 0; i < 2; i++)
            rec.itemsToFill.Add(new Reciever.RecieverItem
            {
                center = Parts.Go("Slot" + i, new Vector3(i * 3f, 0f, 0f)).transform, checkVector = Vector3.one * 0.5f, checkMask = ~0,
                doorTop = Parts.On<BoxCollider>("Top", new Vector3(i * 3f, 5f, 0f)).gameObject,
                doorBottom = Parts.On<BoxCollider>("Bottom", new Vector3(i * 3f, -5f, 0f)).gameObject,
                particle = Parts.On<ParticleSystem>("Particle"), cardToShow = Parts.Mesh(Parts.Go("Hint")).gameObject,
            });
        rec.exitSpot = new Reciever.GateItem { gateL = Parts.Go("GateL"), gateR = Parts.Go("GateR"), openGateX = 2f };
        rec.exitBeam = Parts.Mesh(Parts.Go("Beam")).gameObject;
        rec.OnCompleteCallback = Parts.Event(() => completed++);
        // The theory runs once with a signal operator of two material slots and once with none, so
        // both paths must complete.
        rec.signalOperator = withSignal ? Parts.Mesh(Parts.Go("Signal"), 2).gameObject : null;
        var machine = Parts.Mesh(Parts.Go("Machine"), 3);
        var names = new[] { "freeze_pc_2_key_0", "freeze_pc_2_key_1", "freezer_pc_2_lcd" };
        // The three machine slots are given these names; slot 1 is the one whose texture offset is
        // checked after the right cards.
        for (int i = 0; i < 3; i++) machine.sharedMaterials[i].name = names[i];
        rec.machine = machine.gameObject;
        rec.Activate();
        // Makes a card named after slot of's required item and places it at slot slot's centre, so
        // Card(0, 1) puts slot 1's card into slot 0.
        Collider Card(int slot, int of) => Parts.Item(rec.itemsToFill[of].itemNameReq + "_card", rec.itemsToFill[slot].center.position);

        // Both slots hold each other's card, so this combination is wrong.
        var wrong = new[] { Card(0, 1), Card(1, 0) };
        rec.OnActivateSensor();
        // At 1.2 s the bottom door collider is expected off, and after two more seconds, at 3.2 s,
        // it is expected on again.
        Engine.RunSeconds(1.2f);
        Assert.False(rec.itemsToFill[0].doorBottom.GetComponent<Collider>().enabled);
        Engine.RunSeconds(2f);
        Assert.True(rec.itemsToFill[0].doorBottom.GetComponent<Collider>().enabled);
        Assert.Equal(0, completed);

        // Wrong cards are removed before the right ones are made in the same places.
        foreach (var c in wrong) UnityEngine.Object.Destroy(c.gameObject);
        Card(0, 0);
        Card(1, 1);
        rec.OnActivateSensor();
        Engine.RunSeconds(3f);
        Assert.Equal(1, completed);
        // The right gate is expected to reach openGateX, 2, on its local z axis.
        Assert.Equal(2f, rec.exitSpot.gateR.transform.localPosition.z, 2);
        Assert.Equal(new Vector2(0.5f, 0f), rec.machine.GetComponent<MeshRenderer>().sharedMaterials[1].mainTextureOffset);
        // After a correct combination the sensor is ignored.
        rec.OnActivateSensor();
        Engine.RunSeconds(3f);
        Assert.Equal(1, completed);
    }

    // ---- J24 TV code and teleport ----
    static DisplayTeleport Display(int i)
    {
        var d = SceneKit.Make<DisplayTeleport>("Display" + i);
        // The rect starts with a height of 2, while finishY is 3 and changeSpeed is 0.5.
        var rect = Parts.Go("Rect" + i).AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(0f, 2f);
        return d.Set("RectChange", rect).Set("IconChange", Parts.On<Image>("Change" + i)).Set("IconActive", Parts.On<Image>("Active" + i))
            .Set("finishY", 3f).Set("changeSpeed", 0.5f).Activate();
    }
    /// <summary>
    /// One activation code with three code sprites, three extras, three placeholders and three
    /// displays, one per icon position.
    /// </summary>
    TVObjects Tv(Action matched, Action signal)
    {
        var code = new TVObjects.activationCodes { onCallback = Parts.Event(matched) };
        var places = new List<SpriteRenderer>();
        var displays = new List<DisplayTeleport>();
        for (int i = 0; i < 3; i++)
        {
            code.listOfSprites.Add(Parts.On<SpriteRenderer>("Code" + i));
            code.listOfSpritesExtra.Add(Parts.On<SpriteRenderer>("CodeExtra" + i));
            places.Add(Parts.On<SpriteRenderer>("Place" + i));
            displays.Add(Display(i));
        }
        var tv = SceneKit.Make<TVObjects>().Set("iconList", Parts.Sprites(3)).Set("placeHolderList", places)
            .Set("listOfTeleportDisplays", displays).Set("possibleActivationCodes", new List<TVObjects.activationCodes> { code })
            .Set("onSignalReturnCallback", Parts.Event(signal)).Set("Screen_Error", Parts.Go("Error")).Set("Screen_Items", Parts.Go("Items")).Activate();
        // One frame runs so the setup done in the first update exists before a test reads
        // indexOrderReq or currentMachineIndex.
        Engine.Step();
        return tv;
    }
    static TeleportMachineSmall Teleport(TVObjects tv, Transform exit)
    {
        var feedback = SceneKit.Make<TeleportExplode>().Set("baseLight", Parts.On<SpriteRenderer>("Light"))
            .Set("explodeParticles", Parts.On<ParticleSystem>("Boom")).Activate();
        // Id 1 matches the OnTeleportObject(1) call in the tests, and a push of 3 on z is what the
        // gear's velocity is checked against.
        var spot = new TeleportMachineSmall.TeleportSpot
        {
            target = exit, id = 1, pushForce = new Vector3(0f, 0f, 3f),
            teleportCollider = Parts.On<BoxCollider>("ExitCollider", exit.position + Vector3.up * 3f), targetFeedback = feedback,
        };
        // Doors rest open at local y 2 and close to 0; the check point sits at the origin, where
        // tests place their items.
        return SceneKit.Make<TeleportMachineSmall>()
            .Set("sideDoors", new List<GameObject> { Parts.Go("DoorL"), Parts.Go("DoorR") }).Set("listOfTarget", new List<TeleportMachineSmall.TeleportSpot> { spot })
            .Set("positionOpenY", 2f).Set("positionClousedY", 0f).Set("objectCheckPoint", Parts.Go("Box").transform).Set("connectedTV", tv).Activate();
    }
    /// <summary>
    /// Presses each display until its index matches; with three icons the index wraps mod 3, so
    /// turning index 0 to 2 takes two presses.
    /// </summary>
    static void Dial(TVObjects tv, List<int> code)
    {
        for (int i = 0; i < code.Count; i++)
            while (tv.Get<List<int>>("currentMachineIndex")[i] != code[i]) { tv.OnActivateInput(i); Engine.RunSeconds(0.6f); }
    }

    [Fact]
    public void TheRightCodeTeleportsTheBoxContents()
    {
        TeleportMachineSmall machine = null;
        int signals = 0;
        // The lambdas capture the variable machine, which is still null here and is assigned two
        // lines below before any callback can run.
        var tv = Tv(() => machine.OnTeleportObject(1), () => { signals++; machine.OnOpenDoors(); });
        var exit = Parts.Go("Exit", new Vector3(10f, 0f, 0f)).transform;
        machine = Teleport(tv, exit);
        // A metal-tagged item at the origin lies inside the check point, so it is what the machine
        // sends.
        var gear = Parts.Item("Gear", Vector3.zero, "Int_metal");
        Dial(tv, tv.Get<List<TVObjects.activationCodes>>("possibleActivationCodes")[0].indexOrderReq);

        machine.OnClouseDoors();
        // After 1.7 s the gear is expected at the exit with the spot's push of 3 as its z
        // velocity.
        Engine.RunSeconds(1.7f);
        Assert.Equal(exit.position, gear.transform.position);
        Assert.Equal(3f, gear.attachedRigidbody.velocity.z, 3);
        var spot = machine.Get<List<TeleportMachineSmall.TeleportSpot>>("listOfTarget")[0];
        Assert.False(spot.teleportCollider.enabled);
        // The exit collider stays off for a while after arrival and is back on 1.5 s later, by
        // which point one return signal has opened the doors.
        Engine.RunSeconds(1.5f);
        Assert.True(spot.teleportCollider.enabled);
        Assert.Equal(1, signals);
        Engine.RunSeconds(1.2f);
        Assert.Equal(2f, machine.Get<List<GameObject>>("sideDoors")[0].transform.localPosition.y, 3);
    }

    [Fact]
    public void EachCodeShowsDifferentIcons()
    {
        var places = new List<SpriteRenderer>();
        var displays = new List<DisplayTeleport>();
        var codes = new List<TVObjects.activationCodes>();
        for (int i = 0; i < 3; i++)
        {
            places.Add(Parts.On<SpriteRenderer>("Place" + i));
            displays.Add(Display(i));
        }
        for (int c = 0; c < 4; c++)
        {
            var code = new TVObjects.activationCodes();
            for (int i = 0; i < 3; i++)
            {
                code.listOfSprites.Add(Parts.On<SpriteRenderer>("Code" + i));
                code.listOfSpritesExtra.Add(Parts.On<SpriteRenderer>("CodeExtra" + i));
            }
            codes.Add(code);
        }
        SceneKit.Make<TVObjects>().Set("iconList", Parts.Sprites(5)).Set("placeHolderList", places)
            .Set("listOfTeleportDisplays", displays).Set("possibleActivationCodes", codes).Activate();
        Engine.Step();
        foreach (var code in codes) Assert.Equal(3, new HashSet<int>(code.indexOrderReq).Count);
    }

    [Fact]
    public void NonMetalOrAWrongCodeMovesNothing()
    {
        TeleportMachineSmall machine = null;
        int matched = 0, signals = 0;
        var tv = Tv(() => matched++, () => signals++);
        machine = Teleport(tv, Parts.Go("Exit", new Vector3(10f, 0f, 0f)).transform);
        // A box tag is not metal, so closing the doors shows the error screen instead of
        // teleporting.
        var box = Parts.Item("Box", Vector3.zero, "Int_box");
        machine.OnClouseDoors();
        Engine.RunSeconds(1.5f);
        Assert.True(tv.Get<GameObject>("Screen_Error").activeSelf);
        // The doors are expected back at y 2 within 1.5 s, and the error screen clears 0.6 s later
        // without a return signal.
        Assert.Equal(2f, machine.Get<List<GameObject>>("sideDoors")[0].transform.localPosition.y, 3);
        Engine.RunSeconds(0.6f);
        Assert.False(tv.Get<GameObject>("Screen_Error").activeSelf);
        Assert.Equal(0, signals);

        // A display still turning drops a second press; the code differs in its first icon.
        box.gameObject.tag = "Int_metal";
        var code = tv.Get<List<TVObjects.activationCodes>>("possibleActivationCodes")[0].indexOrderReq;
        // Only the first icon differs: with code[0] = 1, display 0 is dialled to 2.
        Dial(tv, new List<int> { (code[0] + 1) % 3, code[1], code[2] });
        int before = tv.Get<List<int>>("currentMachineIndex")[0];
        // The second of these two presses is dropped while display 0 turns, so the index moves
        // once; from 2 it goes to 0, which is still wrong.
        tv.OnActivateInput(0);
        tv.OnActivateInput(0);
        Assert.Equal((before + 1) % 3, tv.Get<List<int>>("currentMachineIndex")[0]);
        Engine.RunSeconds(0.6f);
        machine.OnClouseDoors();
        // A wrong code matches nothing, yet the machine still sends one return signal and the box
        // stays at the origin.
        Engine.RunSeconds(2.5f);
        Assert.Equal(0, matched);
        Assert.Equal(1, signals);
        Assert.Equal(Vector3.zero, box.transform.position);
    }

    // ---- J25 PC power and reaction ----
    static FixSpot Spot(string name, UnityEvent onFixed = null, UnityEvent onDamage = null)
    {
        var spot = SceneKit.Make<FixSpot>(name);
        // A trigger collider lets the laser beam report entering the spot, and empty events are
        // used when none are given so no event field is null.
        spot.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        return spot.Set("damageParticles", Parts.On<ParticleSystem>("Smoke")).Set("damageParticlesSparks", Parts.On<ParticleSystem>("Sparks"))
            .Set("isBroken", true).Set("onFixedEvent", onFixed ?? new UnityEvent()).Set("onDamageEvent", onDamage ?? new UnityEvent()).Activate();
    }
    static CustomPC_2 Pc(out FixSpot cable, UnityEvent onDamage = null)
    {
        // Localisation is set up first because the PC's error text is a localised value.
        Parts.Localisation();
        var pc = SceneKit.Make<CustomPC_2>();
        // Repairing the cable calls back into the PC, which is how a laser repair reaches the
        // power logic.
        cable = Spot("Cable", Parts.Event(() => pc.OnCableFixedCall()), onDamage);
        // Four rows named lightList_1 to lightList_4 each hold six lights, each with a block that
        // moves out to a local z of 1.
        for (int r = 1; r <= 4; r++)
        {
            var row = new List<CustomPC_2.PCLight>();
            for (int i = 0; i < 6; i++)
                row.Add(new CustomPC_2.PCLight { meshRender = Parts.Mesh(Parts.Go("Light" + r + i)), index = i, obj = Parts.Mesh(Parts.Go("Block" + r + i), 2).gameObject, moveOutsideZ = 1f });
            pc.Set("lightList_" + r, row);
        }
        var green = new Material((Shader)null) { name = "Green" };
        // The same FixSpot is used both as the power cable and as the spot the PC requires;
        // IndexMat_Green is how a test spots the lit light.
        return pc.Set("errorMaterial", new Material((Shader)null)).Set("holderStatus", Parts.Go("Status")).Set("holderPowerBar", Parts.Go("Bar"))
            .Set("cableAttachedForPower", cable).Set("reqFixSpot", cable).Set("textDisplay", Parts.On<TextMeshPro>("Display"))
            .Set("spriteDisplayBacklight", Parts.On<SpriteRenderer>("Backlight")).Set("holderGateDoors", Parts.Go("Gates"))
            .Set("audioSource", Parts.On<AudioSource>("Audio")).Set("slideBoxAudio", Parts.On<AudioSource>("Slide"))
            .Set("wallTextForPower", Parts.On<TextMeshPro>("Wall")).Set("IndexMat_Green", green)
            .Set("IndexMat_Orange", new Material((Shader)null)).Set("IndexMat_Black", new Material((Shader)null)).Activate();
    }
    static LaserGun Gun()
    {
        var gun = SceneKit.Make<LaserGun>();
        // The beam is a child of the gun, and its trigger relay forwards enter and exit to the
        // gun's fix-spot handlers.
        var beam = Parts.Go("Beam", default, gun.transform);
        var enter = new GameObjectEvent();
        var exit = new GameObjectEvent();
        enter.AddListener(gun.OnFixSpotEnter);
        exit.AddListener(gun.OnFixSpotExit);
        // The ignore flags let the relay accept the FixSpot's trigger collider, which has no body.
        beam.AddComponent<CTriggerSpec>().Set("onCallbackObj", enter).Set("onCallbackExitObj", exit).Set("ignoreHasRigidbody", true).Set("ignoreIsTrigger", true);
        return gun.Set("laserLine", Parts.Line("Line")).Set("fromTransPosition", gun.transform).Set("laserBeamHolder", beam)
            .Set("contactParticle", Parts.On<ParticleSystem>("Contact")).Set("sourceAudio", gun.gameObject.AddComponent<AudioSource>())
            .Set("audioTurnOn", new AudioClip("on", 0.2f)).Set("audioIdle", new AudioClip("idle", 1f)).Set("audioTurnOff", new AudioClip("off", 0.2f)).Activate();
    }

    [Fact]
    public void TheLaserFixesTheCableAndTheRightPowerRunsThePuzzle()
    {
        Parts.Tasks();
        var pc = Pc(out var cable);
        var gun = Gun();
        // One frame sets requiredPower, which is read next.
        Engine.Step();
        Assert.False(cable.isFixed);
        int required = pc.Get<int>("requiredPower");
        pc.OnIncomingPower(required);
        // Correct power alone shows no gates while the cable is still broken.
        Assert.False(pc.Get<GameObject>("holderGateDoors").activeSelf);

        gun.Interact();
        // The beam's relay is told the cable entered it, since nothing else reports the contact.
        gun.Get<GameObject>("laserBeamHolder").SendMessage("OnTriggerEnter", cable.GetComponent<Collider>());
        // 250 frames of laser contact repair the cable, after which the earlier correct power
        // opens the gates.
        Engine.Run(250);
        Assert.True(cable.isFixed);
        Assert.Contains(log, l => l.Contains("[TRIGGER_OBJ]"));
        Assert.True(pc.Get<GameObject>("holderGateDoors").activeSelf);
        Assert.False(pc.Get<TextMeshPro>("textDisplay").gameObject.activeSelf);

        // Each press locks the lit light of its row; after the fourth the locked blocks slide out.
        Engine.RunSeconds(0.3f);
        var locked = new List<GameObject>();
        for (int r = 1; r <= 4; r++)
        {
            // Three frames let the lit light move along its row before the green one is found and
            // locked.
            Engine.Run(3);
            var lit = pc.Get<List<CustomPC_2.PCLight>>("lightList_" + r).Find(l => l.meshRender.sharedMaterial == pc.Get<Material>("IndexMat_Green"));
            locked.Add(lit.obj);
            pc.OnActivateDot();
        }
        Engine.RunSeconds(1.5f);
        Assert.All(locked, b => Assert.Equal(1f, b.transform.localPosition.z, 3));
        // A fifth press slides the four locked blocks back to z 0.
        pc.OnActivateDot();
        Engine.RunSeconds(1.5f);
        Assert.All(locked, b => Assert.Equal(0f, b.transform.localPosition.z, 3));
    }

    [Fact]
    public void TooMuchPowerBreaksTheCableAndTooLittleShowsTheNumber()
    {
        Parts.Tasks();
        int damaged = 0;
        var pc = Pc(out var cable, Parts.Event(() => damaged++));
        Engine.Step();
        int required = pc.Get<int>("requiredPower");
        // The cable is repaired directly with OnFixSpot(200), skipping the laser.
        cable.OnFixSpot(200f);
        pc.OnIncomingPower(required);
        var gates = pc.Get<GameObject>("holderGateDoors");
        Assert.True(gates.activeSelf);
        // Power 10 below the requirement keeps the gates for 4 s and hides them by 5.5 s, then
        // shows that number on the display.
        pc.OnIncomingPower(required - 10);
        Engine.RunSeconds(4f);
        Assert.True(gates.activeSelf);
        Engine.RunSeconds(1.5f);
        Assert.False(gates.activeSelf);
        var text = pc.Get<TextMeshPro>("textDisplay");
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal((required - 10).ToString(), text.text);

        // Too much power leaves the cable whole at 4 s and breaks it by 5.5 s, firing the damage
        // event once and showing the CABLE_ERROR text.
        pc.OnIncomingPower(required + 5);
        Engine.RunSeconds(4f);
        Assert.True(cable.isFixed);
        Engine.RunSeconds(1.5f);
        Assert.False(cable.isFixed);
        Assert.Equal(1, damaged);
        Assert.Equal(LocalizationManager.OnGetValue("CABLE_ERROR"), text.text);
    }

    [Fact]
    public void ASecondPressTurnsTheLaserOffAndABrokenPlugHangsLoose()
    {
        var gun = Gun();
        gun.Interact();
        Engine.Run(2);
        // After two frames the line is on; the second Interact turns it off within 0.4 s.
        Assert.True(gun.Get<LineRenderer>("laserLine").enabled);
        gun.Interact();
        Engine.RunSeconds(0.4f);
        Assert.False(gun.Get<LineRenderer>("laserLine").enabled);

        var cable = SceneKit.Make<Cable>();
        // With initPoints the cable builds its own points, and within four frames the line starts
        // at the follow target (2,1,0).
        cable.initPoints = true;
        cable.linePoints = new List<Transform>();
        cable.line = Parts.Line("CableLine");
        var end = Parts.Go("PlugEnd", new Vector3(0f, 1f, 0f), cable.transform);
        cable.connectionEndFollow = Parts.Go("Plug", new Vector3(2f, 1f, 0f)).transform;
        cable.connectionEnd = end.AddComponent<Rigidbody>();
        cable.connectionEnd.isKinematic = true;
        cable.connectionEnd.useGravity = false;
        cable.Activate();
        Engine.Run(4);
        Assert.Equal(new Vector3(2f, 1f, 0f), cable.line.GetPosition(0));

        var wall = Parts.Item("Socket", Vector3.zero).attachedRigidbody;
        var plug = SceneKit.Make<CableBreakCall>("PlugBody");
        plug.attachedCable = cable;
        plug.connectRigidBody = wall;
        // OnJointBreak is sent by hand with a force of 500, as a broken joint would send it.
        plug.Activate().gameObject.SendMessage("OnJointBreak", 500f);
        var joint = plug.GetComponent<ConfigurableJoint>();
        // The test expects a ConfigurableJoint to the wall with a 0.3 limit on x, a loose end that
        // falls and no follow target.
        Assert.Same(wall, joint.connectedBody);
        Assert.Equal(0.3f, joint.linearLimit.limit);
        Assert.Equal(ConfigurableJointMotion.Limited, joint.xMotion);
        Assert.True(cable.connectionEnd.useGravity && !cable.connectionEnd.isKinematic);
        Assert.Null(cable.connectionEndFollow);
    }

    // ---- J26 Pressure machine ----
    NumberMachine Pressure(List<int> cable, FixSpot connection, Action exploded)
    {
        // Each value sent to the cable is appended, so cable[0] is the first value and cable[^1]
        // the latest.
        var feed = new IntValueEvent();
        feed.AddListener(cable.Add);
        return SceneKit.Make<NumberMachine>().Set("textValueScreen", Parts.On<TextMeshPro>("Screen")).Set("transformVolume", Parts.Go("Volume").transform)
            .Set("ParticleSystemVolume", Parts.On<ParticleSystem>("Steam")).Set("holderVentDoor", Parts.Go("Vent")).Set("particleVentDoor", Parts.On<ParticleSystem>("VentSteam"))
            .Set("listConnections", new List<FixSpot> { connection }).Set("OnExplodeCall", Parts.Event(exploded))
            .Set("listOfEventsCable", new List<IntValueEvent> { feed }).Activate();
    }

    [Fact]
    public void PressureAtTheLimitBurstsTheMachine()
    {
        var cable = new List<int>();
        int bursts = 0;
        var spot = Spot("Pipe");
        // The connection starts repaired so that pressure can reach it.
        spot.OnFixSpot(200f);
        var machine = Pressure(cable, spot, () => bursts++);
        Engine.Step();
        // One frame sends the starting value, expected between 10 and 20.
        int start = cable[0];
        Assert.InRange(start, 10, 20);
        machine.OnIncreaseNumber(30);
        machine.OnDecreaseNumber(5);
        // Thirty up and five down give start + 25; a start of 12 gives 37.
        Assert.Equal(start + 25, cable[^1]);
        Engine.RunSeconds(1f);
        var screen = machine.Get<TextMeshPro>("textValueScreen");
        Assert.Equal((start + 25).ToString(), screen.text);

        machine.OnIncreaseNumber(500);
        // A request of 500 is capped at 100, the limit that bursts the machine.
        Assert.Equal(100, cable[^1]);
        // The burst lands between 1.9 and 2.1 s, sends 0, breaks the connection and shows "---".
        Engine.RunSeconds(1.9f);
        Assert.Equal(0, bursts);
        Engine.RunSeconds(0.2f);
        Assert.Equal(1, bursts);
        Assert.Equal(0, cable[^1]);
        Assert.False(spot.isFixed);
        Assert.Equal("---", screen.text);

        // Input waits for the steam release (2 s) and the display to count down.
        machine.OnIncreaseNumber(10);
        Assert.Equal(0, cable[^1]);
        Engine.RunSeconds(2.2f);
        // After 2.2 s the screen counts down to "0" and a new increase of 10 is accepted.
        Assert.Equal("0", screen.text);
        machine.OnIncreaseNumber(10);
        Assert.Equal(10, cable[^1]);
    }

    // ---- J27 Floor maze and converter ----
    [Fact]
    public void MatchingItemsRaiseTheMazeAndOthersAreTossed()
    {
        Parts.Tasks();
        var slots = new List<MazeItemData>();
        for (int i = 0; i < 2; i++)
            slots.Add(new MazeItemData { itemToCheck = Parts.Go("Slot" + i, new Vector3(i * 3f, 0f, 0f)).transform, itemNameToMatch = "shape" + i });
        var holder = Parts.Go("Maze", new Vector3(0f, -4f, 0f));
        var maze = SceneKit.Make<FloorMaze>().Set("listOfPlacesToCheck", slots).Set("itemCheckMask", (LayerMask)~0).Set("mazeHolder", holder).Activate();

        // Both items are named shape1, so slot 0 holds the wrong one.
        var wrong = Parts.Item("shape1", slots[0].itemToCheck.position);
        var right = Parts.Item("shape1", slots[1].itemToCheck.position);
        maze.OnActivateItems();
        Engine.Step();
        // One mismatch tosses both items up at 20 to 29, and no placement message is logged.
        Assert.InRange(wrong.attachedRigidbody.velocity.y, 20f, 29f);
        Assert.InRange(right.attachedRigidbody.velocity.y, 20f, 29f);
        Assert.DoesNotContain(log, l => l.Contains("[PLACE_OBJ_IN_PLACE]"));

        // The tossed items are still at their slots, so renaming the first makes both match.
        wrong.name = "shape0";
        maze.OnActivateItems();
        Engine.RunSeconds(2.1f);
        Assert.Contains(log, l => l.Contains("[PLACE_OBJ_IN_PLACE]"));
        // Within 2.1 s the placement message is logged and the holder rises from -4 to a local y
        // of 0.
        Assert.Equal(0f, holder.transform.localPosition.y, 3);
    }

    /// <summary>A converter whose one recipe makes a robot of a head and a body.</summary>
    static ItemConverter Converter(out GameObject glass)
    {
        Parts.Tasks();
        // The prefab is kept inactive at y 50, well away from the check area, so it is never
        // counted as an input.
        var prefab = Parts.Item("Robot", new Vector3(0f, 50f, 0f)).gameObject;
        prefab.SetActive(false);
        var center = Parts.Go("Center");
        // A centre scaled to 2 sets the size of the check area around the origin.
        center.transform.localScale = new Vector3(2f, 2f, 2f);
        glass = Parts.Go("Glass");
        var converter = SceneKit.Make<ItemConverter>().Set("centerOfCheck", center.transform).Set("itemCreateParent", Parts.Go("Made").transform)
            .Set("glassToManage", glass).Set("converterMask", (LayerMask)~0);
        converter.listOfPossibleItems.Add(new ItemCreateData { prefab = prefab, requiredItems = { "head", "body" }, taskItem = "MainItem" });
        return converter.Activate();
    }

    [Fact]
    public void TheConverterTurnsARecipeIntoItsItemAndReturnsTheRest()
    {
        ItemConverter converter = Converter(out GameObject glass);
        var head = Parts.Item("head", new Vector3(0.5f, 0f, 0f));
        var stray = Parts.Item("wheel", new Vector3(-0.5f, 0f, 0f));
        converter.OnStartConverter();
        // A head with a stray wheel matches no recipe, so within 1.2 s both are pushed out at z
        // -25 and the head is kept.
        Engine.RunSeconds(1.2f);
        Assert.Equal(-25f, head.attachedRigidbody.velocity.z, 3);
        Assert.Equal(-25f, stray.attachedRigidbody.velocity.z, 3);
        Assert.True(head.gameObject.activeSelf && glass.activeSelf);

        // The next frame completes the destruction, so the wheel is gone before the body is
        // checked.
        UnityEngine.Object.Destroy(stray.gameObject);
        Parts.Item("body", new Vector3(-0.5f, 0f, 0f));
        Engine.Step();
        converter.OnStartConverter();
        // One frame consumes the head; one more creates the robot under itemCreateParent.
        Engine.Step();
        Assert.True(head == null);
        Engine.Step();
        var made = converter.Get<Transform>("itemCreateParent").GetChild(0);
        Assert.Equal(-25f, made.GetComponent<Rigidbody>().velocity.z, 3);
        // The glass is off while the robot leaves at z -25 and back on 2.1 s later, with a trigger
        // message logged.
        Assert.False(glass.activeSelf);
        Engine.RunSeconds(2.1f);
        Assert.True(glass.activeSelf);
        Assert.Contains(log, l => l.Contains("[TRIGGER_OBJ]"));
    }

    [Fact]
    public void TheConverterWantsEveryPartAndPutsBackWhatHasNoBody()
    {
        ItemConverter converter = Converter(out GameObject glass);
        var made = converter.Get<Transform>("itemCreateParent");
        // Two heads and no body make nothing; a plate without a body is put back too.
        var heads = new[] { Parts.Item("head_a", new Vector3(0.5f, 0f, 0f)), Parts.Item("head_b", new Vector3(-0.5f, 0f, 0f)) };
        // The plate has no body, so the converter does not put it back, and it stays active.
        var plate = Parts.On<BoxCollider>("Plate");
        converter.OnStartConverter();
        Engine.RunSeconds(2f);
        // Two heads without a body make nothing, and both heads stay in the scene.
        Assert.True(heads[0] != null && heads[1] != null);
        Assert.Equal(0, made.childCount);
        Assert.True(glass.activeSelf && plate.gameObject.activeSelf);

        Parts.Item("body", Vector3.zero);
        converter.OnStartConverter();
        // Adding a body makes one robot within three frames, so one of the suffixed head names
        // counts as a head.
        Engine.Run(3);
        Assert.Equal(1, made.childCount);
    }

    // ---- J28 Laser pipes ----
    static Pipe PipeAt(string name, Vector3 pos, out PipeContact a, out PipeContact b)
    {
        var pipe = SceneKit.Make<Pipe>(name);
        pipe.transform.position = pos;
        // Contact A faces +z half a unit in front of the pipe, and B sits half a unit behind it.
        a = ContactOf(pipe, "A", pos + new Vector3(0f, 0f, 0.5f));
        b = ContactOf(pipe, "B", pos + new Vector3(0f, 0f, -0.5f));
        // B is turned 180 degrees so that it faces -z, the way the laser leaves the pipe.
        b.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        pipe.Set("laserLR", Parts.Line(name + "Line")).Set("contactA", a.transform).Set("contactB", b.transform);
        return pipe.Activate();
    }
    static PipeContact ContactOf(Pipe pipe, string name, Vector3 pos)
    {
        var c = Parts.Go(pipe.name + name, pos, pipe.transform).AddComponent<PipeContact>().Set("mainPipe", pipe);
        c.transform.position = pos;
        var hit = Parts.Go("Hit", pos, c.transform);
        hit.tag = "PipeContact";
        // A 0.4 cube around each contact is what a beam hits.
        hit.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
        return c;
    }

    [Fact]
    public void ALaserPassesDownThePipesToTheTarget()
    {
        // Pipe 1 at z 0 fires from its back contact along -z into pipe 2's front contact at z -3.5;
        // pipe 2 fires on to the target at z -7.
        var p1 = PipeAt("P1", Vector3.zero, out var a1, out _);
        var p2 = PipeAt("P2", new Vector3(0f, 0f, -4f), out var a2, out _);
        // The sign's body starts kinematic; the target hit is expected to release it.
        var level = SceneKit.Make<Level_02>().Set("robotHelpSignHoldPoint", Parts.Item("Sign", new Vector3(9f, 9f, 9f)).attachedRigidbody)
            .Set("audioMetalDoorOpen", Parts.On<AudioSource>("DoorAudio")).Set("laserTargetMaterial", new Material((Shader)null));
        level.Get<Rigidbody>("robotHelpSignHoldPoint").isKinematic = true;
        var target = Parts.Go("Target", new Vector3(0f, 0f, -7f)).AddComponent<PipeTarget>().Set("levelLogic", level);
        var spot = Parts.Go("TargetHit", new Vector3(0f, 0f, -7f), target.transform);
        spot.tag = "PipeContact";
        // The target's hit collider keeps the default unit size, so its front face lies at z -6.5.
        spot.AddComponent<BoxCollider>();

        // Hitting P1's front contact makes P1 fire from its back contact at z -0.5 into P2's front
        // contact at -3.5.
        a1.OnManageHit(true);
        Engine.Run(3);
        Assert.True(a2.isHit);
        Assert.True(target.isHit);
        Assert.True(level.Get<bool>("doorHasPower"));
        Assert.False(level.Get<Rigidbody>("robotHelpSignHoldPoint").isKinematic);
        // P2 fires from z -4.5 and its beam ends on the target's face at -6.5.
        Assert.Equal(-6.5f, p2.Get<LineRenderer>("laserLR").GetPosition(1).z, 3);

        // Switching the first pipe off passes down the chain.
        a1.OnManageHit(false);
        // Switching off spreads down the chain at once, with no frame run.
        Assert.False(a2.isHit);
        Assert.False(target.isHit);
        Assert.False(level.Get<bool>("doorHasPower"));
        Assert.False(p2.Get<LineRenderer>("laserLR").enabled);
    }

    /// <summary>A contact that fails the test, where a real one would overflow the stack, on a call chain that never ends.</summary>
    class BoundedContact : PipeContact
    {
        /// <summary>
        /// EnsureSufficientExecutionStack throws once the stack runs low, so an endless loop of
        /// calls becomes an exception that fails the test.
        /// </summary>
        public override void OnManageHit(bool value) { System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack(); base.OnManageHit(value); }
    }

    [Fact]
    public void SwitchingOffPipesThatFeedEachOtherEnds()
    {
        // P1 fires from z 0 along -z into P2's contact at z -3; P2 fires from x 1 along +z back into P1's contact.
        Pipe Loop(string name, Vector3 hitAt, Vector3 fireFrom, float yaw, out PipeContact hit)
        {
            var pipe = SceneKit.Make<Pipe>(name);
            // The hit contact is the stack-checking subclass, so a chain of calls between the two
            // pipes stops with an exception.
            hit = Parts.Go(name + "A", hitAt, pipe.transform).AddComponent<BoundedContact>().Set("mainPipe", pipe);
            var spot = Parts.Go("Hit", hitAt, hit.transform);
            spot.tag = "PipeContact";
            spot.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
            var from = Parts.Go(name + "B", fireFrom, pipe.transform);
            from.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            pipe.Set("laserLR", Parts.Line(name + "Line")).Set("contactA", hit.transform).Set("contactB", from.transform);
            return pipe.Activate();
        }
        var p1 = Loop("P1", new Vector3(1f, 0f, 0f), Vector3.zero, 180f, out var a1);
        var p2 = Loop("P2", new Vector3(0f, 0f, -3f), new Vector3(1f, 0f, -3f), 0f, out var a2);
        // Hitting P1 lights P2 within three frames, and P2 in turn fires back into P1, closing the
        // loop.
        a1.OnManageHit(true);
        Engine.Run(3);
        Assert.True(a2.isHit);

        // Switching P1 off must end with both contacts clear and both lines off, without the calls
        // circling back forever.
        a1.OnManageHit(false);
        Assert.False(a1.isHit || a2.isHit);
        Assert.False(p1.Get<LineRenderer>("laserLR").enabled || p2.Get<LineRenderer>("laserLR").enabled);
    }
}
