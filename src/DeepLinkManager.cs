/*
 * Reads the URL that opened the app from a native iOS function, shows it in a Text label, and logs
 * deep links delivered through a method call.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using UnityEngine.UI;

public static class DeepLink {
    /// <summary>
    /// "__Internal" binds to a native function linked into the iOS app itself.
    /// </summary>
    [DllImport("__Internal")]
    static extern string GetDeepLinkURL();

    public static string LastURL {
        get {
            // The native function is called on every read and nothing is cached.
            return GetDeepLinkURL();
        }
    }
}

public class ExampleText : MonoBehaviour {
    private Text text;
	// Use this for initialization
	void Start () {
        text = GetComponent<Text>();
        text.text = DeepLink.LastURL;
    }

    /// <summary>
    /// The label is re-read whenever the app regains focus, so it also picks up a link that opened
    /// an app already running.
    /// </summary>
    public void OnApplicationFocus(bool focus) {
        text.text = DeepLink.LastURL;
    }
}

public class UnityDeeplinks : MonoBehaviour {

	void Start () {
	}
	
	void Update () {

	}	

	/// <summary>
	/// Only logs the deep link it is given.
	/// </summary>
	public void onDeeplink(string deeplink){

		Debug.Log("onDeeplink "+ deeplink);

	}
}
