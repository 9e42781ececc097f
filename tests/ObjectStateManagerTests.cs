using StandIn;
using UnityEngine;
using Xunit;

public class ObjectStateManagerTests
{
    [Fact]
    public void EntersStartStateAndMovesBetweenStates()
    {
        Engine.Reset();
        ObjectStateManager osm = null;
        GameObject splash = null, home = null;
        Engine.RegisterScene("Main", () =>
        {
            var root = new GameObject("AppState");
            splash = new GameObject("Splash");
            home = new GameObject("Home");
            splash.transform.SetParent(root.transform);
            home.transform.SetParent(root.transform);
            osm = root.AddComponent<ObjectStateManager>();
            osm.StartStateObject = splash;
        });
        Engine.LoadScene("Main");
        Engine.Step(0.02f);

        Assert.Equal("Splash", osm.CurStateName);
        Assert.True(splash.activeSelf);
        Assert.False(home.activeSelf);

        osm.GotoState("Home");
        Assert.Equal("Home", osm.CurStateName);
        Assert.False(splash.activeSelf);
        Assert.True(home.activeSelf);

        osm.GoBack();
        Assert.Equal("Splash", osm.CurStateName);
        Assert.True(splash.activeSelf);
        Assert.False(home.activeSelf);
    }
}
