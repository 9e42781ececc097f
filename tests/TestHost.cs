// Starts the host's own wiring for a test (fresh engine and data folder, the registered assets and scenes, the
// main scene) and drives it with the host's typed commands; "wait" runs the loop for that much game time.
// Each gets its own empty saved-games cloud folder unless it is given one (a device of the same player).
using System;
using System.IO;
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

    // A restart of the game on the same data folder.
    public TestHost Restart()
    {
        Engine.Quit();
        return new TestHost(DataPath, true, CloudPath);
    }
}
