// Starts the host's own wiring for a test (fresh engine and data folder, the registered assets and scenes, the
// main scene) and drives it with the host's typed commands; "wait" runs the loop for that much game time.
// Each gets its own empty saved-games cloud folder unless it is given one (a device of the same player).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TestHost
{
    public readonly StringWriter Output = new StringWriter();
    public readonly Commands Commands;
    public readonly string DataPath, CloudPath;

    public TestHost(string dataPath = null, bool loadMain = true, string cloudPath = null)
    {
        Engine.Reset();
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Engine.PersistentDataPath = DataPath;
        CloudPath = cloudPath ?? Path.Combine(Path.GetTempPath(), "game-test-cloud-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PLAY_GAMES_CLOUD_PATH", CloudPath);
        HostSetup.Register();
        Commands = new Commands(Output);
        if (loadMain)
        {
            Engine.LoadScene(MainScene.Name);
            Engine.Step(Engine.DefaultDeltaTime);
        }
    }

    // Runs typed commands as the host does; returns what they printed.
    public string Run(params string[] lines)
    {
        Output.GetStringBuilder().Clear();
        foreach (var line in lines)
        {
            float wait = Commands.Execute(line);
            Engine.Step(Engine.DefaultDeltaTime);
            if (wait > 0f) Engine.Run(wait);
        }
        return Output.ToString();
    }

    // A loopback port no one listens on now.
    public static int FreePort()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public const string TrackSelect = "AppState/Campaign/TrackSelect";

    // A new player (EULA accepted, tutorial done) on the campaign's track selection, the desert's first `completed`
    // difficulties done; random numbers from seed 1.
    public static TestHost Campaign(int completed = 0)
    {
        var h = new TestHost();
        UnityEngine.Random.InitState(1);
        h.Run("wait 2.5", "click AppState/EULA/Accept");
        MainScene.Profile.DisableTutorial();
        for (int i = 0; i < completed; i++) MainScene.Profile.SetTrackWithDifficultyCompleted("track-desert", (SingleplayerDifficulty.Difficulty)i);
        h.Run("click AppState/Home/Singleplayer");
        return h;
    }

    // Picks the desert (and a difficulty; by default the one the selection sets), starts its race and runs `wait` seconds.
    public void StartDesert(float wait, string difficulty = null)
    {
        Run("click " + TrackSelect + "/Scroller/TrackItem(Clone)/Select");
        if (difficulty != null) Run("click " + TrackSelect + "/Difficulty/" + difficulty);
        Run("click " + TrackSelect + "/StartButton", "wait " + wait.ToString(CultureInfo.InvariantCulture));
    }

    // One lap of the desert loop with the joystick at `stick` (east, north, west, south, east).
    public static string[] Lap(string stick) => new[] { "down " + stick, "drag " + stick + " 100 0", "wait 1.3", "drag " + stick + " 0 100",
        "wait 1.5", "drag " + stick + " -100 0", "wait 2.9", "drag " + stick + " 0 -100", "wait 1.6", "drag " + stick + " 100 0", "wait 3" };

    public static void Has(string text, params string[] parts) { foreach (var part in parts) Assert.Contains(part, text); }

    // Frames with a little real time between them (answers come on other threads) until done, at most `seconds`.
    public static void Until(Func<bool> done, float seconds = 30f)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds) { Engine.Step(Engine.DefaultDeltaTime); Thread.Sleep(5); }
        Assert.True(done());
    }

    // The exceptions logged while `run` runs.
    public static System.Collections.Generic.List<string> Errors(Action run)
    {
        var errors = new System.Collections.Generic.List<string>();
        UnityEngine.Application.LogCallback log = (text, stack, type) => { if (type == UnityEngine.LogType.Exception) errors.Add(text); };
        UnityEngine.Application.logMessageReceivedThreaded += log;
        try { run(); } finally { UnityEngine.Application.logMessageReceivedThreaded -= log; }
        return errors;
    }

    // A restart of the game on the same data folder.
    public TestHost Restart()
    {
        Engine.Quit();
        return new TestHost(DataPath, true, CloudPath);
    }
}
