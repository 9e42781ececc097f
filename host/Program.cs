// The start: plays Unity's part. Registers the assets and scenes (HostSetup), loads the main scene, runs the
// loop in real time and reads typed commands from standard input (Commands), one command a frame.
// `--data DIR` names the data folder; `--dev` makes a development build (Debug.isDebugBuild); `--ar` gives an AR device.
using System;
using System.Collections.Concurrent;
using System.Threading;
using StandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--data") Engine.PersistentDataPath = args[i + 1];
        if (Array.IndexOf(args, "--dev") >= 0) Engine.IsDebugBuild = true;
        if (Array.IndexOf(args, "--ar") >= 0) UnityEngine.XR.ARFoundation.ARDevice.SystemState = UnityEngine.XR.ARFoundation.ARSystemState.SessionInitializing;

        var lines = new ConcurrentQueue<string>();
        bool inputClosed = false;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            inputClosed = true;
        }) { IsBackground = true }.Start();

        HostSetup.Register();
        Engine.RealTime = true;
        Engine.LoadScene(MainScene.Name);
        var commands = new Commands(Console.Out);
        float waitUntil = 0f;
        while (!commands.QuitRequested)
        {
            Engine.Step(0f);
            if (UnityEngine.Time.realtimeSinceStartup >= waitUntil)
            {
                if (lines.TryDequeue(out string line)) waitUntil = UnityEngine.Time.realtimeSinceStartup + commands.Execute(line);
                else if (inputClosed) break;
            }
            Thread.Sleep(15);
        }
        Engine.Quit();
    }
}
