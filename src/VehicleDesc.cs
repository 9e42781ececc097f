/*
 * Asset describing a selectable vehicle: display name, thumbnails, store cost and ownership,
 * prefab, a string ID and three 1-to-5 ratings.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "VehicleDesc", menuName = "Assets/Create VehicleDesc")]
public partial class VehicleDesc : ScriptableObject {
	public string Name;
	public Sprite Thumbnail;
	public Sprite ThumbnailColor;
	public bool ShowInStore;
	public int Cost;
	public bool OwnFromBeginning;
	public string ID = Guid.NewGuid().ToString();
	public GameObject Prefab;

	/// <summary>
	/// Nothing here enforces the nine-point total.
	/// </summary>
	[Header("Make sure no more or less than 9 attribute points are placed")]
	[Range(1, 5)]
	public int SpeedParameter = 3;
	[Range(1, 5)]
	public int GripParameter = 3;
	[Range(1, 5)]
	public int HandlingParameter = 3;
}
