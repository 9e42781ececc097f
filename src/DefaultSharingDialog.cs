/*
 * Opens the iOS share sheet with editable text, a fixed store link and an image. After a
 * successful share it adds 5 currency to the local profile and hides this dialog.
 */
using SA.iOS.Social;
using TMPro;
using UnityEngine;

public class DefaultSharingDialog : MonoBehaviour {

    public LocalPlayerProxy PlayerProxy;
	public string ShareText;
	public Texture2D ShareImage;

	public TMP_InputField TextInputField;

	void Start () {
		// Every edit in the input field copies the full field text into ShareText, so the sheet
		// always sends the latest wording.
		TextInputField.onValueChanged.AddListener((string text) => { SetNewText(); });	    
	}

	public void SetNewText() {		
		ShareText = TextInputField.text;		
	}

	public void CreateSharingDialog () {
		ISN_UIActivityViewController sharingDialog =  new ISN_UIActivityViewController();				
        sharingDialog.SetText(ShareText + "\n" + "https://itunes.apple.com/us/app/krystal-kart/idYOUR_APP_ID?ls=1&mt=8");
		sharingDialog.AddImage(ShareImage);
		sharingDialog.Present((result) => {
			
			// The callback runs after the sheet closes. A failure only logs the error, so no
			// currency is given and the dialog stays open.
			if (result.IsSucceeded) {
                PlayerProxy.LocalPlayerProfile.Currency += 5;
                Debug.Log("Completed: "  + result.Completed);
				Debug.Log("ActivityType: " + result.ActivityType);
                gameObject.SetActive(false);
			} else {
				Debug.Log("ISN_UIActivityViewController error: " + result.Error.FullMessage);
			}
		});
	}
}
