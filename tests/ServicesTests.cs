/*
 * Checks that profile changes reach a cloud save slot and are read on a later start, that
 * analytics events go out for buttons, screen changes and quit, and that a deep link is logged.
 * Start clears the social manager's static instance and builds a host with its own data and cloud
 * folders, so each call acts as the game launching on a device. A test hands one host's CloudPath
 * to a later Start to read what the first game saved. Events is the recorded analytics list,
 * cleared before each phase so the asserts see only that phase's events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using StandIn;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

public class ServicesTests
{
    // The game starting on a device: the process's statics start over (SocialPlatformsManager's instance).
    static TestHost Start(string data = null, string cloud = null)
    {
        // The private static field that holds the manager's instance is set to null, so the next
        // host's scene starts without the earlier game's instance.
        typeof(SocialPlatformsManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var h = new TestHost(data, true, cloud);
        // A tenth of a second lets the scene run its start-up before the test reads or changes the
        // profile.
        h.Run("wait 0.1");
        return h;
    }

    /// <summary>
    /// Made is set only by the OnDeserialized callback, so it turns true only if a Foreign object
    /// is actually built from a stream.
    /// </summary>
    [Serializable] class Foreign { public static bool Made; [OnDeserialized] void Read(StreamingContext context) { Made = true; } }

    [Fact]
    public void ProfileChangesAreSavedToTheCloudAndReadOnANewDevice()
    {
        TestHost first = null;
        // Errors runs the start and returns what it logged as errors; a first start with no cloud
        // slot yet must log none.
        Assert.Empty(TestHost.Errors(() => first = Start()));   // its empty slot
        Assert.True(Social.localUser.authenticated);
        MainScene.Profile.playerName = "Ann";
        MainScene.Profile.Currency = 42;
        MainScene.Music.playerMusicVolumeSlider.value = 0.25f;   // queued by the music manager as it is destroyed at quit
        Engine.Quit();

        // A new data folder with the first game's cloud folder stands for another device on the
        // same account.
        Start(null, first.CloudPath);
        Assert.Equal("Ann", MainScene.Profile.playerName);
        Assert.Equal(42, MainScene.Profile.Currency);
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("playerMusicVolume", 1f));
        // The first line of PlayerPrefs.meta is read as a number, and it must be above zero.
        Assert.True(long.Parse(File.ReadAllLines(Path.Combine(first.CloudPath, "PlayerPrefs.meta"))[0]) > 0);   // played time

        // A slot holding other types is refused before any of them is made.
        using (var file = File.Create(Path.Combine(first.CloudPath, "PlayerPrefs.bin")))
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(file, new List<object> { new Foreign() });
#pragma warning restore SYSLIB0011
        // The slot now holds a serialized list of Foreign, so this start must log a
        // SerializationException.
        Assert.Contains(TestHost.Errors(() => Start(null, first.CloudPath)), e => e.StartsWith("SerializationException"));
        Assert.False(Foreign.Made);
    }

    [Fact]
    public void TheLastQueuedValueWinsAndADeviceThatDeclinedSignInReadsNothing()
    {
        var first = Start();
        MainScene.Profile.Currency = 1;
        MainScene.Profile.Currency = 2;
        Engine.Quit();

        var declined = new TestHost();
        // Saving SocialServicesLogin as 0 in this host's data folder makes the next start that
        // uses the folder skip sign-in.
        PlayerPrefs.SetInt("SocialServicesLogin", 0);
        PlayerPrefs.Save();
        Start(declined.DataPath, first.CloudPath);
        Assert.False(Social.localUser.authenticated);
        // Currency is not 2 here, so the cloud slot was not read.
        Assert.NotEqual(2, MainScene.Profile.Currency);
        Assert.Empty(TestHost.Errors(Engine.Quit));   // no slot to save to

        // A signed-in start on the same cloud reads 2, the later of the two values set before
        // quitting.
        Start(null, first.CloudPath);
        Assert.Equal(2, MainScene.Profile.Currency);
    }

    static List<KeyValuePair<string, Dictionary<string, object>>> Events => AnalyticsEvent.StandInRecorded;

    [Fact]
    public void ButtonClicksStateEntriesAndQuitAreSent()
    {
        var h = new TestHost(null, false);
        // Three buttons, one for each priority, are added to Home each time the scene is built,
        // before it loads.
        Engine.RegisterScene(MainScene.Name, () =>
        {
            MainScene.Build();
            foreach (var prio in new[] { AnalyticsParams.Prio.Exclude, AnalyticsParams.Prio.IncludeOnce, AnalyticsParams.Prio.IncludeAlways })
                Ui.Button(prio.ToString(), MainScene.Home).gameObject.AddComponent<AnalyticsParams>().prio = prio;
        });
        Events.Clear();
        Engine.LoadScene(MainScene.Name);
        h.Run("wait 3");
        Assert.DoesNotContain(Events, e => e.Key == "Splash.Enter");
        Assert.Equal("Home", Events.Single(e => e.Key == "Home.Enter").Value["StatePath"]);

        Events.Clear();
        // Each button is clicked twice: Exclude sends nothing, IncludeOnce sends on the first
        // click only, IncludeAlways sends on both.
        foreach (var name in new[] { "Exclude", "IncludeOnce", "IncludeAlways" }) h.Run("click AppState/Home/" + name, "click AppState/Home/" + name);
        Assert.Equal(new[] { "Home.IncludeOnce", "Home.IncludeAlways", "Home.IncludeAlways" }, Events.Select(e => e.Key).Where(k => k.StartsWith("Home.")));
        Assert.Equal("Home.", Events[0].Value["StatePath"]);
        Assert.Equal("Home.IncludeOnce", Events[0].Value["ButtonPath"]);

        // Leaving a screen is sent with its time there, counted from its last entry when the back key returned to it.
        Events.Clear();
        // Home is left for the menu's Settings, Escape comes back to Home, and after 0.5 s
        // Settings is opened again; the second Leave measures about that 0.5 s and not the whole
        // time since the first entry.
        h.Run("click AppState/Home/Menu", "click AppState/Home/Menu/Settings", "wait 1", "key Escape", "wait 0.5", "click AppState/Home/Menu/Settings");
        var left = Events.Where(e => e.Key == "Home.Leave").Select(e => (float)e.Value["StateDuration"]).ToList();
        Assert.Equal(2, left.Count);
        Assert.InRange(left[1], 0.4f, 0.7f);

        Events.Clear();
        Engine.Quit();
        // Quit is sent before Suspend.
        Assert.Equal(new[] { "Quit", "Suspend" }, Events.Select(e => e.Key).Where(k => k == "Quit" || k == "Suspend"));
        // The waits add up to 3 + 1 + 0.5 = 4.5 s, so the session's seconds_played falls between
        // 4.4 and 5.
        Assert.InRange((float)Events.First(e => e.Key == "Quit").Value["seconds_played"], 4.4f, 5f);
    }

    [Fact]
    public void ADeepLinkSentByThePlugInIsLogged()
    {
        var h = new TestHost();
        var logged = new List<string>();
        Application.LogCallback log = (text, stack, type) => logged.Add(text);
        Application.logMessageReceivedThreaded += log;
        // The send command delivers an onDeeplink message with the link to the UnityDeeplinks
        // object.
        h.Run("send UnityDeeplinks onDeeplink kart://track/2");
        Application.logMessageReceivedThreaded -= log;
        Assert.Contains("onDeeplink kart://track/2", logged);
    }
}
