// Online Quickplay through the main scene's Quickplay screen with the matchmaker service in the test process; the last
// test runs the service and a second player (a host process with its own data folder) as programs and races it.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static TestHost;

public class QuickplayTests
{
    const string Q = "AppState/Quickplay", Lobby = Q + "/Lobby", Stick = Q + "/Race/Steering/Joystick";
    static readonly string[] Lap = TestHost.Lap(Stick);
    static QuickplayManager Man => MainScene.NetMan;
    static PlayerProfile P => MainScene.Profile;
    static string Wait(float s) => "wait " + s.ToString("0.00", CultureInfo.InvariantCulture);

    // A player past the EULA and the tutorial whose manager uses the service at the port (by default one started here,
    // with a match name of the test's own: the in-process service keeps other tests' matches).
    sealed class Online : IDisposable
    {
        public readonly TestHost H;
        readonly Microsoft.AspNetCore.Builder.WebApplication m_service;
        readonly string m_product = Engine.ProductName;

        public Online(int port = 0)
        {
            if (port == 0)
            {
                m_service = Services.Program.Build(new[] { "--port", (port = TestHost.FreePort()).ToString() });
                m_service.StartAsync().GetAwaiter().GetResult();
                Engine.ProductName = "Kart" + Guid.NewGuid().ToString("N");
            }
            H = new TestHost();
            Man.matchPort = port;
            H.Run("wait 2.5", "click AppState/EULA/Accept");
            P.DisableTutorial();
        }

        public void Enter() => H.Run("click AppState/Home/Multiplayer", "click AppState/Home/ModeConfirm/Start");

        public void Dispose()
        {
            NetworkManager.Shutdown();
            Engine.Reset();
            Engine.ProductName = m_product;
            m_service?.StopAsync().GetAwaiter().GetResult();
        }
    }

    static VehiclePower UseShield(GameObject vehicle)
    {
        var power = vehicle.GetComponent<VehiclePower>();
        power.EquipedPower = GameAssets.Powers.PowersComp.Powers.Find(p => p.Power == PowerUpSystem.PowerRegister.Shield);
        power.UsePower();
        return power;
    }

    [Fact]
    public void LoneHostCreatesTheMatchRacesAloneAndGetsPlaceRankAndAnotherMatch()
    {
        using var online = new Online();
        var h = online.H;
        online.Enter();
        Until(() => Man.matcher.State == QuickplayMatchMaker.States.InMatch_Server);
        Has(h.Run("wait 0.1", "show " + Lobby), "Major \"Looking for opponents...\"", "Slot0\n    Name \"" + P.playerName + "\"\n    Emblem <Level1Emblem>",
            "Owner0 <Level1Emblem>\n      Owned \"Owned by you\"\n      Chance \"High Chance\"");

        // Alone past the join time (allowed here): the track loads, the vehicle replaces the lobby player, a lap finishes.
        Man.MinMatchPlayerCount = 1;
        int exp = P.Exp;
        h.Run("wait 20.2");
        Has(h.Run("show " + Q + "/Race"), "Position \"1st\"", "Lap \"Lap 1/1\"");
        var vehicle = Man.Slots[0].PlayerVehicle;
        Assert.True(vehicle.GetComponent<NetworkIdentity>().isLocalPlayer);
        UseShield(vehicle); // relayed by the server: it starts on every player's copy of the user's vehicle, this one too
        h.Run("wait 0.1");
        Assert.NotNull(vehicle.GetComponentInChildren<Shield>());
        // A held stick is a finger on the screen: the player is not dropped as away.
        h.Run("down " + Stick);
        Man.AfkTimeUntilDrop = 3f;
        h.Run(Wait(Man.RaceTime.CountDown));
        h.Run(Lap);
        Assert.Equal(QuickplayClientManager.States.InRace_WaitForEndRace, Man.clientSide.State);

        var results = h.Run("wait 3.5", "show Results", "show " + Q + "/Result");
        Assert.Matches("Place1\n.*\n    Name \"" + P.playerName + "\"\n    Time \"[0-9.]+\"", results);
        Has(results, "Rank \"1010\"");
        Assert.Equal((1, 1010, exp + 25), (P.MatchesWon, P.Rank, P.Exp));

        var matcher = Man.matcher;
        h.Run("click " + Q + "/Result/AgainButton");
        Assert.NotSame(matcher, Man.matcher);
        Until(() => Man.matcher.State == QuickplayMatchMaker.States.InMatch_Server);
        h.Run("click " + Lobby + "/CancelButton");
        Assert.Equal("Home", MainScene.AppState.CurStateName);
        Assert.False(NetworkServer.active || NetworkClient.active);
    }

    [Fact]
    public void FailedOrUnansweredMatchmakerRequestsRestartMatchmaking()
    {
        int restarts = 0, timeouts = 0;
        Application.LogCallback count = (text, _, _) => { restarts += text == "[QPMatch] Restarting Matchmaking" ? 1 : 0; timeouts += text.EndsWith("timed out!") ? 1 : 0; };
        Application.logMessageReceivedThreaded += count;
        var silent = new TcpListener(IPAddress.Loopback, 0); // takes connections, never answers
        silent.Start();
        try
        {
            using var online = new Online(TestHost.FreePort());
            online.Enter();
            Until(() => restarts > 3);
            Has(online.H.Run("wait 15", "show " + Lobby + "/Status"), "Major \"Looking for match...\"", "Minor \"(matchmaking service not responding)\"");

            online.H.Run("click " + Lobby + "/CancelButton");
            Man.matchPort = ((IPEndPoint)silent.LocalEndpoint).Port;
            online.Enter();
            restarts = timeouts = 0;
            online.H.Run("wait 5.6");
            Assert.Equal((1, 1, QuickplayMatchMaker.States.WaitForMatchList), (timeouts, restarts, Man.matcher.State));
        }
        finally
        {
            Application.logMessageReceivedThreaded -= count;
            silent.Stop();
        }
    }

    [Fact]
    public void ServerPicksTheTrackWeightedByThePlayersPreferences()
    {
        // The harbour bought today outweighs the desert owned for a year (preference: all days owned / own days).
        using var online = new Online();
        P.AddNewTrackDescToOwned(GameAssets.Tracks[1]);
        PlayerPrefs.SetInt("track-desertYearBought", DateTime.Now.Year - 1);
        UnityEngine.Random.InitState(1);
        online.Enter();
        Until(() => Man.serverSide?.SelectedTrack != null);
        Assert.Equal("track-harbour", Man.serverSide.SelectedTrack.TrackID);
    }

    [Fact]
    public void ATrackAskedForWhileAnotherLoadsReplacesIt()
    {
        new TestHost();
        Man.TrackManager.LoadTrack("track-desert", null);
        Man.TrackManager.LoadTrack("track-harbour", null);
        Until(() => Man.TrackManager.IsTrackLoaded);
        Engine.Run(0.5f);
        Assert.Equal("Harbour Run", Man.TrackManager.TrackName);
        Assert.False(UnityEngine.SceneManagement.SceneManager.GetSceneByName(GameAssets.Tracks[0].SceneName).IsValid());
    }

    [Fact]
    public void FinishOrderIsByTimeThenSlotWithNonFinishersLast()
    {
        Engine.Reset();
        var slots = Enumerable.Range(0, 4).Select(i => { var s = new GameObject("Slot").AddComponent<QuickplaySlot>(); s.Index = (byte)i; return s; }).ToList();
        slots[3].OnFinishedRace(20f);
        slots[1].OnFinishedRace(20f);
        slots[2].OnFinishedRace(12f);
        Assert.Equal(0, QuickplaySlot.SortRaceFinishPosition(slots[1], slots[1]));
        slots.Sort(QuickplaySlot.SortRaceFinishPosition);
        Assert.Equal(new[] { 2, 1, 3, 0 }, slots.Select(s => (int)s.Index));
    }

    // A program of the test output folder (Host.dll, Services.dll) whose input the test writes and whose output it reads.
    sealed class Program : IDisposable
    {
        readonly Process m_process;
        readonly StringBuilder m_out = new StringBuilder();

        public Program(string dll, string args, int matchPort = 0)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, dll) + "\" " + args) { RedirectStandardInput = true, RedirectStandardOutput = true };
            if (matchPort > 0) start.Environment["MATCH_SERVICE"] = "127.0.0.1:" + matchPort;
            m_process = Process.Start(start);
            m_process.OutputDataReceived += (_, e) => { lock (m_out) m_out.AppendLine(e.Data); };
            m_process.BeginOutputReadLine();
        }

        public string Output { get { lock (m_out) return m_out.ToString(); } }
        public void Send(params string[] lines) { foreach (var line in lines) m_process.StandardInput.WriteLine(line); }
        public bool Exited { get { if (m_process.HasExited) m_process.WaitForExit(); return m_process.HasExited; } } // and its output read
        public void Dispose() { if (!m_process.HasExited) m_process.Kill(); m_process.Dispose(); }
    }

    // Each place's name and time on the results screen.
    static string Places(string show) => string.Join(", ", Regex.Matches(show, @"(Place[0-9])\n.*\n\s*Name ""(.*)""\n\s*Time ""(.*)""").Select(m => m.Groups[1] + " " + m.Groups[2] + " " + m.Groups[3]));

    [Fact]
    public void TwoHostProcessesMatchRaceEachOtherAndSeeTheSameResults()
    {
        int port = TestHost.FreePort();
        using var service = new Program("Services.dll", "--port " + port);
        Until(() => service.Output.Contains("listening"));
        using var other = new Program("Host.dll", "--data \"" + Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")) + "\"", port);
        Engine.RealTime = true;
        try
        {
            // The first player finds no match and hosts; the second (a new player: EULA and tutorial first) lists and joins.
            using var online = new Online(port);
            var h = online.H;
            online.Enter();
            Until(() => Man.matcher.State == QuickplayMatchMaker.States.InMatch_Server);
            other.Send("wait 2.5", "click AppState/EULA/Accept", "click AppState/Home/Multiplayer", "click AppState/Home/ModeConfirm/Start", "wait 1.5", "click TutorialScene/Finish", "wait 1", "show " + Lobby);
            Until(() => Man.PlayerCount == 2 && other.Output.Contains("Owned \""), 40f); // the lobby shown to its last line
            string them = Man.Slots[1].PlayerName;
            Has(other.Output, "Name \"" + P.playerName + "\"", "Name \"" + them + "\"\n    Emblem <Level1Emblem>", "Owned \"Owned by you\"");
            Has(h.Run("show " + Lobby), "Name \"" + them + "\"");

            // Both load the track and start at the same network time; the host's shield starts on the other's screen too.
            // The other drives from the start, the host a second later: the other's finish starts the host's forced end.
            Man.WaitForPlayersDuration = 0f;
            Until(() => Man.clientSide.State == QuickplayClientManager.States.InRace);
            float countdown = Man.RaceTime.CountDown;
            other.Send(Lap.Prepend(Wait(countdown)).Prepend("where QuickplayVehicle(Clone)").Append("where QuickplayVehicle(Clone)").ToArray());
            h.Run(Wait(countdown + 1f));
            UseShield(Man.Slots[0].PlayerVehicle);
            var theirCar = Man.Slots[1].PlayerVehicle.transform;
            float theirEast = theirCar.position.x;
            bool forcedEnd = false;
            foreach (var line in Lap.Take(10).Concat(Enumerable.Repeat("wait 0.1", 30)))
            {
                h.Run(line);
                theirEast = Math.Max(theirEast, theirCar.position.x);
                forcedEnd |= Man.RaceTime.ForcedRaceEndInitiated;
            }
            Assert.True(theirEast > 8f && forcedEnd); // their car went round on this screen
            Until(() => Man.clientSide.State == QuickplayClientManager.States.RaceResults);
            var seen = Regex.Matches(other.Output, @"QuickplayVehicle\(Clone\) at (.*) turned").Select(m => m.Groups[1].Value).ToArray();
            Assert.True(seen.Length == 2 && seen[0] != seen[1]); // and the host's on theirs
            Assert.Contains("3P_PowerUp_shield_start", other.Output);

            // Both see the same places and times; the winner gains rank, the other loses some and counts a loss.
            string mine = h.Run("wait 1", "show Results");
            int mark = other.Output.Length;
            other.Send("show Results", "show " + Q + "/Result");
            Until(() => other.Output.Substring(mark).Contains("AgainButton"));
            string theirs = other.Output.Substring(mark);
            Assert.StartsWith("Place1 " + them + " ", Places(theirs));
            Assert.Equal(Places(mine), Places(theirs));
            Has(theirs, "Rank \"1015\"");
            Assert.Equal((990, 1, 0), (P.Rank, P.MatchesLost, P.MatchesWon));

            // The host leaves: the other stays on its results until it goes home too.
            h.Run("click Results/ContinueButton");
            Assert.Equal("Home", MainScene.AppState.CurStateName);
            other.Send("wait 0.5", "click Results/ContinueButton", "show AppState/Home", "quit");
            Until(() => other.Exited);
            Has(other.Output.Substring(mark), "[QPClient] DisconnectedFromServer", "Singleplayer");
        }
        finally { Engine.RealTime = false; }
    }
}
