// Tests of the camera zones (J21): CameraWallSwitch's left, center and right triggers set the camera
// limits and fade wall groups, sprites and what stands in the hidden spaces; CameraWallSwitchSimple
// does it for the player only, with the limits it has.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class CameraWallTests
{
    readonly Shader fade = Shader.Find("SimpleFade");
    readonly GameCamera cam;
    readonly Collider playerCol;

    public CameraWallTests()
    {
        SceneKit.Fresh();
        Play.Level();
        GameLogic.stuffDB.shaderSimpleFade = fade;
        cam = GameCamera.Instance;
        cam.camLimitX1 = new GameObject("X1");
        cam.camLimitX2 = new GameObject("X2");
        cam.camLimitZ1 = new GameObject("Z1");
        cam.camLimitZ2 = new GameObject("Z2");
        cam.camLimitZ1.transform.localPosition = new Vector3(0f, 0f, -1f);
        playerCol = Play.player.gameObject.AddComponent<CapsuleCollider>();
    }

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

    static bool Faded(MeshRenderer r) => r.materials[0].renderQueue == 3000 && r.materials[0].GetColor("_Color").a < 0.01f;

    /// <summary>A player trigger of the scene calling the zone's method.</summary>
    CTrigger Zone(string name, UnityAction call)
    {
        var zone = new GameObject(name).AddComponent<CTrigger>();
        zone.collideWithTags.Add("Player");
        zone.canDestroyOnTrigger = false;
        zone.onCallback = new UnityEvent();
        zone.onCallback.AddListener(call);
        return zone;
    }

    [Fact]
    public void TheCenterFadesBothWallGroupsAndEachSideBringsItsGroupBack()
    {
        MeshRenderer a = Wall("WallA", new Vector3(0f, 0f, 5f)), b = Wall("WallB", new Vector3(10f, 0f, 5f)), desk = Wall("Desk", new Vector3(20f, 0f, 0f));
        Material deskMaterial = desk.sharedMaterials[0];
        var sign = new GameObject("Sign").AddComponent<SpriteRenderer>();
        var space = new GameObject("SpaceB").transform;
        space.position = new Vector3(20f, 0f, 0f);
        space.localScale = new Vector3(4f, 4f, 4f);
        var room = SceneKit.Make<CameraWallSwitch>("Room");
        room.Set("listOfWallsToHideA", new List<WallFadeData> { new WallFadeData(a) }).Set("listOfSpritesToHide", new List<SpriteRenderer> { sign })
            .Set("listOfWallsToHideB", new List<WallFadeData> { new WallFadeData(b) }).Set("spaceToHideB", new List<Transform> { space })
            .Set("camLeftVec", new Vector4(-10f, -2f, -3f, 3f)).Set("camMidVec", new Vector4(-5f, 5f, -3f, 3f)).Set("camRightVec", new Vector4(2f, 10f, -4f, 4f)).Activate();
        CTrigger left = Zone("Left", room.OnTriggerLeft), center = Zone("Center", room.OnTriggerCenter), right = Zone("Right", room.OnTriggerRight);

        center.gameObject.SendMessage("OnTriggerEnter", playerCol);
        Assert.Equal(-5f, cam.camLimitX1.transform.localPosition.x);
        Assert.Equal(3f, cam.camLimitZ2.transform.localPosition.z);
        Assert.Same(fade, a.materials[1].shader);
        Assert.Equal(0.4f, a.materials[0].GetFloat("_Brightness"), 3);
        Assert.Equal(0.9f, a.materials[1].GetFloat("_Brightness"), 3);
        Engine.RunSeconds(0.6f);
        Assert.True(Faded(a) && Faded(b) && Faded(desk));
        Assert.False(a.enabled || b.enabled || desk.enabled);
        Assert.Equal(0f, sign.color.a, 3);
        Assert.Equal("Standard", deskMaterial.shader.name);

        right.gameObject.SendMessage("OnTriggerEnter", playerCol);
        Assert.Equal(2f, cam.transform.position.x, 3);
        Assert.True(a.enabled);
        Engine.RunSeconds(0.6f);
        Assert.Equal("Standard", a.sharedMaterials[0].shader.name);
        Assert.Equal(1f, sign.color.a, 3);
        Assert.False(b.enabled);

        left.gameObject.SendMessage("OnTriggerEnter", playerCol);
        Assert.Equal(-2f, cam.transform.position.x, 3);
        Engine.RunSeconds(0.6f);
        Assert.True(b.enabled && desk.enabled);
        Assert.Same(deskMaterial, desk.sharedMaterials[0]);
    }

    [Fact]
    public void ASimpleZoneAppliesOnlyItsSetLimitsAndOnlyForThePlayer()
    {
        MeshRenderer wall = Wall("Wall", new Vector3(0f, 0f, 5f));
        var zone = SceneKit.Make<CameraWallSwitchSimple>("Zone");
        zone.Set("listOfWallsToHide", new List<WallFadeData> { new WallFadeData(wall) })
            .Set("cameraLimitsEnter", new Vector4(-4f, 4f, 0f, 0f)).Set("cameraLimitsExit", new Vector4(-8f, 8f, -6f, 6f)).Activate();
        Collider crate = new GameObject("Crate").AddComponent<BoxCollider>();

        zone.gameObject.SendMessage("OnTriggerEnter", crate);
        Engine.RunSeconds(0.6f);
        Assert.True(wall.enabled);
        Assert.Equal(0f, cam.camLimitX1.transform.localPosition.x);

        zone.gameObject.SendMessage("OnTriggerEnter", playerCol);
        Assert.Equal(-4f, cam.camLimitX1.transform.localPosition.x);
        Assert.Equal(-1f, cam.camLimitZ1.transform.localPosition.z);
        Engine.RunSeconds(0.6f);
        Assert.False(wall.enabled);

        zone.gameObject.SendMessage("OnTriggerExit", playerCol);
        Assert.Equal(-8f, cam.camLimitX1.transform.localPosition.x);
        Assert.Equal(-6f, cam.camLimitZ1.transform.localPosition.z);
        Engine.RunSeconds(0.6f);
        Assert.True(wall.enabled);
        Assert.Equal("Standard", wall.sharedMaterials[0].shader.name);
    }
}
