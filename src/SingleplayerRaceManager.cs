/*
 * Runs one single-player race from loading to results. PrepareRace loads the selected track scene
 * additively and gathers the bots for the chosen difficulty; once the scene is loaded and an AR
 * content frame exists, the countdown starts and TrackSetup spawns the player and the bots. Each
 * finishing vehicle reports through SignalFinish, and when the finished count matches the active
 * vehicles, the win or loss and its rewards are recorded and the track is unloaded before the
 * results are shown. TerminateRace unloads the track and returns home without scoring.
 */
using System.Collections;
using System.Collections.Generic;
using Scatter.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public partial class SingleplayerRaceManager : MonoBehaviour
{
	public LocalPlayerProxy				PlayerProxy;
	public RaceTime						RacingTime;
	public SingleplayerTrackInformation TrackInformation;
	public SingleplayerDifficulty		Difficulty;
	public ObjectStateManager			OfflineCampaignStateManager;
	public ObjectStateManager			AppStateManager;
	public ActiveVehiclesTracker		ActiveVehicles;
	public GameObject					RaceObject;
	public GameObject					LoadObject;
	public GameObject					ResultObject;
	public GameObject					HomeObject;
	public GameObject					ContinueButtonObject;
	public GameObject					PlayerVehiclePrefab;
	public GameObject					BotPrefab;
	/// <summary>
	/// Pool of bot colors; it must hold at least one color that differs from the player's, because
	/// PickRandomVehicleColor keeps drawing until it finds one.
	/// </summary>
	public List<Color>					AIColors = new List<Color>();

	[System.Serializable]
	public partial class FinishedVehicleInfo
	{
		public float		Time;
		public VehicleDesc	VehicleDesc;
		public string		Name;
		public GameObject	Vehicle;
		public Color		VehicleColor;
		

	}

	// Holds the right bot settings from SingleplayerTrackInformation
	[HideInInspector]
	public List<SingleplayerTrackInformation.BotSettings>	BotsData;
	/// <summary>
	/// Rewards for the race just ended, set by EndRaceAfterDelay: the track's own difficulty entry
	/// on a first win, or small fixed values otherwise.
	/// </summary>
	public SingleplayerTrackInformation.TrackDifficultySettings
															CompletedDifficulty;
	public SpawnLocations			m_spawns;
	private int						m_spawnIndex;
	public bool						PlayerHasFinished;
	public bool						AllCarsHasFinished;
	private AsyncOperation			TrackLoadOperation;
	private AsyncOperation			TrackUnloadOperation;
	public RaceTime					RaceTime;
	public SteeringUIEnabler		SteeringUIEnabler;

	/// <summary>
	/// Vehicles in the order they finished; index 0 decides whether the player won. PrepareRace
	/// recreates the list for each race.
	/// </summary>
	public List<FinishedVehicleInfo>FinishedVehicles;

	public UnityEvent				OnRaceFinish;
	public UnityEvent				OnRaceEnd;

	IEnumerator WaitForContentFrame()
	{
		Debug.Log("[SingleplayerRaceManager] Waiting for ContentFrame...");

		ARCameraTransform cameraTransform = FindObjectOfType<ARCameraTransform>();

		// Polls once per frame and searches again for the camera component while it is missing;
		// the race does not start until it exists and has its content frame.
		while (cameraTransform == null || cameraTransform.ContentFrameCube == null)
		{
			if (cameraTransform == null) cameraTransform = FindObjectOfType<ARCameraTransform>();
			yield return null;
		}

		Debug.Log("[SingleplayerRaceManager] ContentFrame Detected!");


		RaceTime.StartRace(5f, 5f);
		TrackSetup();

		OfflineCampaignStateManager.GotoStateObject(RaceObject);

	}

	public void PrepareRace()
	{
		ContinueButtonObject.SetActive(false);
		OfflineCampaignStateManager.GotoStateObject(LoadObject);
		TrackLoadOperation = SceneManager.LoadSceneAsync(TrackInformation.CurrentSelectedDesc.SceneName, LoadSceneMode.Additive);
		// Making the track the active scene means objects instantiated later, such as the vehicles
		// in TrackSetup, are created in the track scene and are removed with it when it unloads.
		TrackLoadOperation.completed += (async) =>
		{
			Debug.Log("[SingleplayerRaceManager] Track Loaded!");
			// Set the track active
			Scene scene = SceneManager.GetSceneByName(TrackInformation.CurrentSelectedDesc.SceneName);
			SceneManager.SetActiveScene(scene);

			StartCoroutine(WaitForContentFrame());
		};


		// Appends every bot from each entry that matches both the selected track and the selected
		// difficulty; BotsData is not cleared here, so it depends on EndRaceAfterDelay or
		// TerminateRace having cleared it after the previous race.
		foreach (SingleplayerTrackInformation.TrackSettings settings in TrackInformation.CampaignTracks)
		{
			if (settings.TrackDescription == TrackInformation.CurrentSelectedDesc)
			{
				foreach (SingleplayerTrackInformation.TrackDifficultySettings difficultySettings in settings.DifficultyAndReward)
				{
					if (difficultySettings.TrackDifficulty == Difficulty.CurrentSelectedTrackDifficulty)
					{
						for (int i = 0; i < difficultySettings.Bots.Count; i++)
						{
							BotsData.Add(difficultySettings.Bots[i]);
						}
					}
				}
			}
		}

		FinishedVehicles = new List<FinishedVehicleInfo>();
	}

	public void TrackSetup()
	{
		// Spawn index and finish flags are reset for every new track.
		m_spawnIndex = 0;
		AllCarsHasFinished = false;
		PlayerHasFinished = false;
		m_spawns = FindObjectOfType<SpawnLocations>();

		// Spawn slot 0 goes to the player and slot n to the nth bot, so the track needs at least
		// one more spawn location than there are bots.
		Transform playerTransform = m_spawns.VehicleSpawnLocations[m_spawnIndex].transform;
		GameObject player = Instantiate(PlayerVehiclePrefab, playerTransform.position, playerTransform.rotation, null);
		// The player's vehicle takes the profile's player name, and SignalFinish later copies that
		// name into its finish entry.
		player.name = PlayerProxy.LocalPlayerProfile.playerName;


		foreach (SingleplayerTrackInformation.BotSettings botSettings in BotsData)
		{
			m_spawnIndex++;
			Debug.Log("INdex: " + m_spawnIndex);
			Transform botTransform = m_spawns.VehicleSpawnLocations[m_spawnIndex].transform;
			GameObject bot = Instantiate(BotPrefab, botTransform.position, botTransform.rotation, null);
			bot.name = botSettings.Name;


			VehicleSkinSwapper botSwapper = bot.GetComponent<VehicleSkinSwapper>();

			botSwapper.SetSkin(botSettings.Desc.ID);

			// Each bot's color is drawn on its own, so bots may share a color but never get the
			// player's current color.
			Color color = PickRandomVehicleColor(player);
			botSwapper.SetColor(color);

			
			AIControl ai = bot.GetComponent<AIControl>();
			ai.Difficulty = botSettings.BotDifficulty;
		}
	}

	/// <summary>
	/// Draws again until the color differs from the player vehicle's color; an empty list throws on
	/// indexing, and a list holding only the player's color recurses without end.
	/// </summary>
	public Color PickRandomVehicleColor(GameObject player)
	{
		int randomColorIndex = Random.Range(0, AIColors.Count);
		Color color = AIColors[randomColorIndex];

		// Recursion if player color is the same as AIColor
		if (player.GetComponent<VehicleSkinSwapper>().GetColor() == color)
		{
			return PickRandomVehicleColor(player);
		}
		else
		{
			return color;
		}
	}

	public void SignalFinish(GameObject vehicle)
	{
		// Stop vehicle
		vehicle.GetComponent<VehicleDrive>().DriveForce = 0;
		vehicle.GetComponent<VehicleDrive>().TurnForce = 0;

		// The finish time is the race clock's elapsed time at this call, and the applied skin ID
		// is resolved to its vehicle description for the results.
		FinishedVehicleInfo	fvi = new FinishedVehicleInfo();

		string				skinID = vehicle.GetComponent<VehicleSkinSwapper>().AppliedSkinID;
		VehicleDesc			appliedDesc = PlayerProxy.PackResManager.GetVehicleDescByID(skinID);

		fvi.VehicleDesc = appliedDesc;
		fvi.Time = RacingTime.RaceElapsedTime;
		fvi.Name = vehicle.name;
		fvi.Vehicle = vehicle;
		fvi.VehicleColor = vehicle.GetComponent<VehicleSkinSwapper>().GetColor();

		FinishedVehicles.Add(fvi);

		// Only the local player's finish stops the race clock, shows the Continue button and hides
		// the steering controls.
		if (PlayerProxy.LocalVehicle == vehicle)
		{
			PlayerHasFinished = true;
			ContinueButtonObject.SetActive(true);
			RacingTime.FinishRace();
			SteeringUIEnabler.JoystickObject.SetActive(false);
			SteeringUIEnabler.DriveButtonObject.SetActive(false);
		}

		// AllCarsHasFinished keeps the ending coroutine from starting twice if more finish reports
		// arrive.
		if (FinishedVehicles.Count == ActiveVehicles.GetVehicleCount() && !AllCarsHasFinished)
		{
			AllCarsHasFinished = true;
			StartCoroutine(EndRaceAfterDelay());
		}
	}

	IEnumerator EndRaceAfterDelay()
	{
		// The bot list is cleared at once so the next PrepareRace starts empty, and listeners of
		// OnRaceFinish get two seconds before scoring and unloading.
		BotsData.Clear();
		OnRaceFinish.Invoke();
		yield return new WaitForSeconds(2f);

		string				curSelectedTrackID = TrackInformation.CurrentSelectedDesc.ID;
		SingleplayerDifficulty.Difficulty
							curSelectedTrackDifficulty = Difficulty.CurrentSelectedTrackDifficulty;
		// Completion is read before this race changes it, so a first-time win is detected here and
		// then recorded below.
		bool				curSelectedTrackDifficultyCompleted = PlayerProxy.LocalPlayerProfile.GetTrackWithDifficultyCompleted(curSelectedTrackID, curSelectedTrackDifficulty.ToString());

		// Add Wins and Losses, Reward the Player, Experience
		// If Player is the first to finish the Race
		if (PlayerProxy.LocalVehicle == FinishedVehicles[0].Vehicle)
		{
			PlayerProxy.LocalPlayerProfile.MatchesWon += 1;

			if (!curSelectedTrackDifficultyCompleted)
			{// Track&Difficulty not Completed before, give respective rewards
				PlayerProxy.LocalPlayerProfile.SetTrackWithDifficultyCompleted(curSelectedTrackID, curSelectedTrackDifficulty);
				CompletedDifficulty = TrackInformation.GetCurrentTrackSetting();
			}
			else
			{// Track&Difficulty already Completed before, give small rewards		
				// A repeat win earns 10 experience and 3 currency; a loss below earns 5 and 2.
				CompletedDifficulty.ExpReward = 10;
				CompletedDifficulty.CurrencyReward = 3;
			}
		}
		else
		{// Player Lost the race
			PlayerProxy.LocalPlayerProfile.MatchesLost += 1;
			CompletedDifficulty.ExpReward = 5;
			CompletedDifficulty.CurrencyReward = 2;
		}

		StartCoroutine(EndRace());
	}

	public IEnumerator EndRace()
	{
		// OnRaceEnd fires before the track unloads, and the results state is shown only once the
		// unload has finished.
		OnRaceEnd.Invoke();

		TrackUnloadOperation = SceneManager.UnloadSceneAsync(TrackInformation.CurrentSelectedDesc.SceneName);
		yield return TrackUnloadOperation;
		OfflineCampaignStateManager.GotoStateObject(ResultObject);
	}

	public void FinishRaceWithContinueButton()
	{
		// This is called on when the player CLICKS/TAPS on the continue button
		// Prepare the Results Panel
		var allVehicles = ActiveVehiclesTracker.activeVehiclesTracker.AllRacingVehicles;
		// Finishes every vehicle that has not yet crossed the line, so all remaining racers are
		// ended as soon as Continue is tapped.
		foreach (GameObject vehicle in allVehicles)
		{
			if (vehicle.GetComponent<VehicleLapProgress>().FinishedRace == false)
			{
				vehicle.GetComponent<VehicleLapProgress>().Finish();
			}
		}
	}

	public void TerminateRace()
	{
		// Quits without scoring: clears the bots, fires OnRaceEnd, and moves to the home state
		// only after the track scene has unloaded.
		BotsData.Clear();
		OnRaceEnd.Invoke();
		TrackUnloadOperation = SceneManager.UnloadSceneAsync(TrackInformation.CurrentSelectedDesc.SceneName);
		TrackUnloadOperation.completed += (async) =>
		{
			AppStateManager.GotoStateObject(HomeObject);
		};
	}
}
