/*
 * Spawns bot prefab copies at the scene's NetworkStartPosition and keeps them in a list, so
 * RemoveBot destroys them oldest first.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

public partial class VehicleLabAIInstantiator : MonoBehaviour
{
	public GameObject spawn;
	public GameObject BotPrefab;
	public List<GameObject> SpawnedBots = new List<GameObject>();

	public void CreateBot ()
	{
		NetworkStartPosition startPosition = FindObjectOfType<NetworkStartPosition> ();

		// Without a start position, no bot is created and the list is unchanged.
		if (startPosition == null)
			return;

		spawn = startPosition.gameObject;

		if (spawn == null)
			return;

		var bot = Instantiate(BotPrefab, null);
		Debug.Log (spawn);

		bot.transform.position = spawn.transform.position;

		SpawnedBots.Add (bot);
	}

	public void RemoveBot ()
	{
		if (SpawnedBots.Count > 0)
		{
			Destroy (SpawnedBots [0]);
			SpawnedBots.RemoveAt (0);
		}
	}
}
