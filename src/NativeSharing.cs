/*
 * Shares a screenshot with the user's text through the platform share sheet.
 * ShareScreenshotWithText adds 5 to the local profile's Currency, hides UIObject, encodes
 * ShareImage to PNG under the persistent data folder and passes that file path to NativeShare with
 * the message. PlayerProxy, UIObject, ShareImage and TextInputField are all dereferenced without
 * null checks, so all of them must be assigned.
 */
using UnityEngine;
using TMPro;
using System.IO;



public partial class NativeSharing : MonoBehaviour
{
    public TMP_InputField TextInputField;
    public LocalPlayerProxy PlayerProxy;
    public GameObject UIObject;

    public Texture2D ShareImage;
    public string ShareImageName = "share";

    public void ShareScreenshotWithText()
    {
        // The award is granted before the image is written or shared, so it is kept even if no
        // file exists to share.
        PlayerProxy.LocalPlayerProfile.Currency += 5;  //award player for sharing
        UIObject.SetActive(false);
        byte[] bytes = ShareImage.EncodeToPNG();

        string imagePath = ShareImageName + ".png";
        string path = Application.persistentDataPath + "/" + imagePath;
        
        
        // The PNG is written only when no file exists at the path yet; an existing file with the
        // same ShareImageName is shared as it stands.
        if (!File.Exists(path))
            File.WriteAllBytes(path, bytes);

        // The typed text is followed by a store listing address built from Application.identifier.
        string message = TextInputField.text + "\n" + "https://play.google.com/store/apps/details?id=" + Application.identifier;
        var shareSubject = "";
        if (File.Exists(path))
        {
            NativeShare.Share(message, path, string.Empty, shareSubject, "image/png", true, string.Empty);
        }
    }
}
