// Tests of the camera zones (J21): CameraWallSwitch's left, center and right triggers set the camera
// limits and fade wall groups, sprites and what stands in the hidden space.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class CameraWallTests
{
    /// <summary>
    /// Builds a wall with a collider and two shared materials. Only the first gets a _Brightness of
    /// 0.5, so the asserts can tell the slots apart: after the center trigger, slot 0 reads 0.4 and
    /// slot 1 reads 0.9.
    /// </summary>
    static MeshRenderer Wall(string name, Vector3 at)
    {
        var wall = new GameObject(name);
        wall.transform.position = at;
        wall.AddComponent<BoxCollider>();
        var r = wall.AddComponent<MeshRenderer>();
        var m = new Material(Shader.Find("Standard"));
        m.SetFloat("_Brightness", 0.5f);
        r.sharedMaterials = new[] { m, new Material(Shader.Find("Standard")) };
        return r;
    }

    /// <summary>
    /// Counts a wall as hidden only when all three hold: the renderer is disabled, its first
    /// instance material sits in render queue 3000 (Unity's transparent queue), and that material's
    /// _Color alpha is under 0.01.
    /// </summary>
    static bool Faded(MeshRenderer r) => !r.enabled && r.materials[0].renderQueue == 3000 && r.materials[0].GetColor("_Color").a < 0.01f;

    [Fact]
    public void TheCenterFadesBothWallGroupsAndEachSideBringsItsGroupBack()
    {
        SceneKit.Fresh();
        Play.Level();
        // The fade shader is stored in stuffDB and also kept here, so the asserts can compare a
        // material's shader to it by reference.
        Shader fade = GameLogic.stuffDB.shaderSimpleFade = Shader.Find("SimpleFade");
        GameCamera cam = GameCamera.Instance;
        // The camera limits start as bare objects at the origin; each trigger writes its vector
        // into their local positions.
        cam.camLimitX1 = new GameObject("X1");
        cam.camLimitX2 = new GameObject("X2");
        cam.camLimitZ1 = new GameObject("Z1");
        cam.camLimitZ2 = new GameObject("Z2");
        Collider player = Play.player.gameObject.AddComponent<CapsuleCollider>();
        MeshRenderer a = Wall("WallA", new Vector3(0f, 0f, 5f)), b = Wall("WallB", new Vector3(10f, 0f, 5f)), desk = Wall("Desk", new Vector3(20f, 0f, 0f));
        // The desk's original shared material is kept to prove two things: the fade never changes
        // it (its shader stays Standard), and the left trigger puts back this very object.
        Material deskMaterial = desk.sharedMaterials[0];
        var sign = new GameObject("Sign").AddComponent<SpriteRenderer>();
        var space = new GameObject("SpaceB").transform;
        // SpaceB is centered on the desk at (20, 0, 0) with scale 4. The desk is in no wall list,
        // yet it is still faded with SpaceB.
        space.position = new Vector3(20f, 0f, 0f);
        space.localScale = new Vector3(4f, 4f, 4f);
        var room = SceneKit.Make<CameraWallSwitch>("Room");
        // The camera vectors read as X1, X2, Z1, Z2. For example, camMidVec (-5, 5, -3, 3) gives
        // X1 = -5 and Z2 = 3 after the center trigger.
        room.Set("listOfWallsToHideA", new List<WallFadeData> { new WallFadeData(a) }).Set("listOfSpritesToHide", new List<SpriteRenderer> { sign })
            .Set("listOfWallsToHideB", new List<WallFadeData> { new WallFadeData(b) }).Set("spaceToHideB", new List<Transform> { space })
            .Set("camLeftVec", new Vector4(-10f, -2f, -3f, 3f)).Set("camMidVec", new Vector4(-5f, 5f, -3f, 3f)).Set("camRightVec", new Vector4(2f, 10f, -4f, 4f)).Activate();
        // The scene's player triggers call the zone's methods.
        void Enter(UnityAction call)
        {
            // Each Enter call builds a fresh CTrigger that accepts only the "Player" tag and
            // forwards to one zone method. The zone is therefore reached through the same tag
            // filter a scene trigger uses.
            var zone = new GameObject("Trigger").AddComponent<CTrigger>();
            zone.collideWithTags.Add("Player");
            zone.onCallback = new UnityEvent();
            zone.onCallback.AddListener(call);
            zone.gameObject.AddComponent<BoxCollider>();
            zone.gameObject.SendMessage("OnTriggerEnter", player);
        }

        Enter(room.OnTriggerCenter);
        // The center applies camMidVec to the limits and swaps a's second material to the fade
        // shader at once, before any frame runs.
        Assert.True(cam.camLimitX1.transform.localPosition.x == -5f && cam.camLimitZ2.transform.localPosition.z == 3f && a.materials[1].shader == fade);
        Assert.Equal(0.4f, a.materials[0].GetFloat("_Brightness"), 3);
        Assert.Equal(0.9f, a.materials[1].GetFloat("_Brightness"), 3);
        // By 0.6 s the fade is complete: both wall groups, the desk inside SpaceB and the sign's
        // alpha are hidden, while the desk's shared material still has Standard.
        Engine.RunSeconds(0.6f);
        Assert.True(Faded(a) && Faded(b) && Faded(desk) && sign.color.a < 0.01f && deskMaterial.shader.name == "Standard");

        Enter(room.OnTriggerRight);
        // The right zone's bounds are [2, 10] on x, so the camera lands on x = 2, its lower edge.
        Assert.Equal(2f, cam.transform.position.x, 3);
        Engine.RunSeconds(0.6f);
        // The right side restores group A (enabled, Standard shader back, sign opaque again) and
        // leaves group B hidden.
        Assert.True(a.enabled && !b.enabled && a.sharedMaterials[0].shader.name == "Standard" && sign.color.a > 0.99f);
        Enter(room.OnTriggerLeft);
        // The left bounds are [-10, -2], so the camera, at x = 2, is brought to -2.
        Assert.Equal(-2f, cam.transform.position.x, 3);
        Engine.RunSeconds(0.6f);
        Assert.True(b.enabled && desk.sharedMaterials[0] == deskMaterial);
    }

    [Fact]
    public void TheSimpleZoneSetsTheNonZeroLimitsForThePlayerAndFadesGlassAndHologramsTheirOwnWay()
    {
        SceneKit.Fresh();
        Play.Level();
        GameLogic.stuffDB.shaderSimpleFade = Shader.Find("SimpleFade");
        GameCamera cam = GameCamera.Instance;
        // Set assigns the four camLimit fields by name, each to a fresh object at the origin.
        foreach (string n in new[] { "X1", "X2", "Z1", "Z2" }) cam.Set("camLimit" + n, new GameObject(n));
        // Z1 is the only limit that starts non-zero. The enter vector's z parts are 0, and Z1 must
        // still read -7 after the player enters.
        cam.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, -7f);
        MeshRenderer plain = Wall("Plain", Vector3.zero), glass = Wall("Glass", Vector3.zero), holo = Wall("Holo", Vector3.zero);
        // Glass starts with alpha 0.5 and the hologram with _Alpha 0.36. Both values must come
        // back after the exit.
        glass.sharedMaterials[0].SetColor("_Color", new Color(1f, 1f, 1f, 0.5f));
        holo.sharedMaterials[0].SetFloat("_Alpha", 0.36f);
        // The glass's own material array is kept so the restore can be checked by reference.
        Material[] glassOwn = glass.sharedMaterials;
        var zone = SceneKit.Make<CameraWallSwitchSimple>("Zone");
        zone.Set("listOfWallsToHide", new List<WallFadeData> { new WallFadeData(plain), new WallFadeData(glass) { caseGlass = true }, new WallFadeData(holo) { caseHologram = true } })
            .Set("cameraLimitsEnter", new Vector4(3f, 9f, 0f, 0f)).Set("cameraLimitsExit", new Vector4(-4f, 4f, -2f, 2f)).Activate();
        Collider player = Play.player.gameObject.AddComponent<CapsuleCollider>(), box = new GameObject("Box").AddComponent<BoxCollider>();

        // A collider that is not the player changes nothing: the plain wall stays shown and X1
        // stays 0.
        zone.SendMessage("OnTriggerEnter", box);
        Assert.True(plain.enabled && cam.camLimitX1.transform.localPosition.x == 0f);
        zone.SendMessage("OnTriggerEnter", player);
        // Only the non-zero enter parts are written: X1 becomes 3, Z1 keeps -7, and the camera
        // moves to x = 3.
        Assert.True(cam.camLimitX1.transform.localPosition.x == 3f && cam.camLimitZ1.transform.localPosition.z == -7f);
        Assert.Equal(3f, cam.transform.position.x, 3);
        // The plain wall switches to SimpleFade at once. The glass keeps its Standard material and
        // stays out of queue 3000.
        Assert.True(plain.materials[0].shader.name == "SimpleFade" && glass.materials[0].shader.name == "Standard" && glass.materials[0].renderQueue != 3000);
        Assert.Equal(0.9f, plain.materials[1].GetFloat("_Brightness"), 3);
        Engine.RunSeconds(0.6f);
        // After 0.6 s all three are disabled, and the hologram's _Alpha has been driven under
        // 0.01.
        Assert.True(!plain.enabled && !glass.enabled && !holo.enabled && holo.materials[0].GetFloat("_Alpha") < 0.01f);

        zone.SendMessage("OnTriggerExit", player);
        // The exit vector is written whole, zero or not: Z1 becomes -2 and X2 becomes 4.
        Assert.True(cam.camLimitZ1.transform.localPosition.z == -2f && cam.camLimitX2.transform.localPosition.x == 4f);
        Engine.RunSeconds(0.6f);
        Assert.True(glass.enabled && glass.sharedMaterials[0] == glassOwn[0] && plain.sharedMaterials[0].shader.name == "Standard");
        Assert.Equal(0.5f, glass.materials[0].GetColor("_Color").a, 3);
        Assert.Equal(0.36f, holo.materials[0].GetFloat("_Alpha"), 3);
    }
}
