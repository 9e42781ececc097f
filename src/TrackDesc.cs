/*
 * Asset describing one track; ID starts as a fresh GUID and serves as the key for ownership and
 * lookup.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TrackDesc", menuName = "Assets/Create TrackDesc")]
public class TrackDesc : ScriptableObject
{
    public string ID = Guid.NewGuid().ToString();
    public string DisplayName;
    public string SceneName;
    public Sprite Thumbnail;
    public bool ShowInStore;
    public int Cost;
    public bool OwnFromBeginning;
    public int Laps = 3;
}
