/*
 * Checks that the first Globals stays Globals.Instance across a scene load, while a second
 * instance removes only its own component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GlobalsTests
{
    [Fact]
    public void FirstInstanceStaysAcrossASceneLoadAndASecondRemovesItsOwnComponent()
    {
        SceneKit.Fresh();
        var first = SceneKit.Make<Globals>().Activate();
        var second = SceneKit.Make<Globals>().Activate();
        var secondObject = second.gameObject;
        Engine.Step();
        // The second's GameObject survives one step; only its Globals component is gone.
        Assert.True(secondObject != null);
        Assert.Null(secondObject.GetComponent<Globals>());

        SceneManager.LoadScene("level_Z0L0");
        Engine.Run(2);

        Assert.Equal("level_Z0L0", SceneManager.GetActiveScene().name);
        Assert.True(first != null);
        Assert.Same(first, Globals.Instance);
    }
}
