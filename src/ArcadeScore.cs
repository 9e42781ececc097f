/*
 * Keeps a per-vehicle tally of pickups and shows the top four on the placement texts.
 * AddScoreToVehicle increments the matching racer, or adds a new racer named after the vehicle
 * object with one point, then re-sorts the list and redraws the texts.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class ArcadeScore : MonoBehaviour
{
	[Serializable]
	public partial class ArcadeRacer
	{
		public string	Name;
		public int		Score;
		public GameObject	Vehicle;
	}

	public List<ArcadeRacer>		Racers;

	public TextMeshProUGUI			Placement1Text;
	public TextMeshProUGUI			Placement2Text;
	public TextMeshProUGUI			Placement3Text;
	public TextMeshProUGUI			Placement4Text;

	private void OnEnable()
	{
		Placement1Text.text = string.Empty;
		Placement2Text.text = string.Empty;
		Placement3Text.text = string.Empty;
		Placement4Text.text = string.Empty;
	}

	public void AddScoreToVehicle(GameObject vehicle)
	{
		foreach (ArcadeRacer racer in Racers)
		{
			if (racer.Vehicle == vehicle)
			{
				racer.Score++;
				SortProgress(Racers);
				SetProgress();
				return;
			}
		}

		// Otherwise
		ArcadeRacer newRacer = new ArcadeRacer();
		newRacer.Vehicle = vehicle;
		newRacer.Name = vehicle.name;
		newRacer.Score++;
		Racers.Add(newRacer);
		SortProgress(Racers);
		SetProgress();
	}

	private void SortProgress (List<ArcadeRacer> progresses)
	{
		// Orders by descending score; List.Sort is not stable, so racers with equal scores may
		// swap places between calls.
		progresses.Sort((a, b) =>
		{
			if (a.Score > b.Score)
				return -1;

			else if (a.Score < b.Score)
				return 1;

			return 0;
		});
	}

	private void SetProgress()
	{
		// Only as many placement texts as there are racers are filled; the rest keep the empty
		// text set in OnEnable.
		if (Racers.Count >= 1)
		{
			Placement1Text.text = Racers[0].Name + " - " + Racers[0].Score;
		}

		if (Racers.Count >= 2)
		{
			Placement2Text.text = Racers[1].Name + " - " + Racers[1].Score;
		}

		if (Racers.Count >= 3)
		{
			Placement3Text.text = Racers[2].Name + " - " + Racers[2].Score;
		}

		if (Racers.Count >= 4)
		{
			Placement4Text.text = Racers[3].Name + " - " + Racers[3].Score;
		}
	}
}
