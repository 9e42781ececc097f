/*
 * Builds the developer track picker from two sources. Build scenes from TrackManager get buttons
 * right away in Awake, and a coroutine adds buttons for the asset bundles listed by a local
 * server. Every button is a clone of a hidden template, and clicking it passes the button's ID to
 * QuickplayManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

public partial class DevTrackSelection : MonoBehaviour {

  public TrackManager TrackManager;
  public QuickplayManager QuickplayManager;
  public GameObject TrackButtonTemplate;
  public GameObject BuildTracksContainer;
  public GameObject ServerTracksContainer;

  private void Awake() {
    // The template is hidden first because each clone copies its active state. AddTrackButton then
    // switches each clone on.
    TrackButtonTemplate.SetActive(false);
    PopulateBuildTracks();
    PopulateServerTracks();
  }

  private void AddTrackButton(GameObject container, string trackName, string trackID) {
    GameObject newButton = Object.Instantiate(TrackButtonTemplate, container.transform);
    newButton.transform.GetChild(0).GetComponent<Text>().text = trackName;
    newButton.gameObject.SetActive(true);
    // The lambda captures this call's trackID, so each button selects its own track.
    newButton.GetComponent<Button>().onClick.AddListener(() => SelectTrack(trackID));
  }

  private void PopulateBuildTracks() {
    List<string> scenes = TrackManager.GetBuildScenePaths();
    foreach (var scene in scenes) {
      string sceneName = Path.GetFileNameWithoutExtension(scene);
      // The scene path is the ID and the file name without extension is the label, so
      // "Assets/Scenes/Track1.unity" is shown as "Track1".
      AddTrackButton(BuildTracksContainer, sceneName, scene);
    }
  }

  private void PopulateServerTracks() {
    StartCoroutine(PopulateServerTracksAsync());
  }

  private IEnumerator PopulateServerTracksAsync() {
    var www = UnityWebRequest.Get("http://192.168.1.10:4040/AssetBundlesRacebox");
    Debug.Log("[DevTrackSelection] request sent");
    yield return www.SendWebRequest();
    // On a failed request only the error is logged, and the build-scene buttons stay as the whole
    // list.
    if (www.isHttpError || www.isNetworkError) {
      Debug.Log("[DevTrackSelection] request error " + www.error);
    }
    else {
      string result = www.downloadHandler.text;
      Debug.Log("[DevTrackSelection] request result " + result);

      var json = JObject.Parse(result);
      // Expects an object whose "files" array holds entries that each have "filename" and "url". A
      // missing key throws and stops adding buttons.
      JArray entries = json["files"].Value<JArray>();
      foreach (JToken entry in entries) {
        string filename = entry["filename"].Value<string>();
        // Files whose names end in "manifest" are skipped, so only the bundle files themselves get
        // buttons.
        if (filename.EndsWith("manifest")) {
          continue;
        }

        string url = entry["url"].Value<string>();
        AddTrackButton(ServerTracksContainer, entry["filename"].Value<string>(), url);
      }
    }
  }

  public void SelectTrack(string trackName) {
    Debug.Log("[DevTrackSelection] SelectTrack: " + trackName);
    QuickplayManager.SelectDevTrack(trackName);
  }
}
