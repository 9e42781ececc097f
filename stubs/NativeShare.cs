// Stand-in for the NativeShare plug-in (Android share intent, global namespace): there is no share sheet here;
// each share is recorded and printed.
using System.Collections.Generic;

public static class NativeShare
{
    public class StandInShare { public string Body, FilePath, Url, Subject, MimeType, ChooserText; public bool Chooser; }

    // Stand-in only: every share asked for, in order.
    public static readonly List<StandInShare> StandInShares = new List<StandInShare>();

    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html",
        bool chooser = false, string chooserText = "Select sharing app")
    {
        StandInShares.Add(new StandInShare { Body = body, FilePath = filePath, Url = url, Subject = subject, MimeType = mimeType, Chooser = chooser, ChooserText = chooserText });
        UnityEngine.Debug.Log("[Share] " + (body ?? "").Replace("\n", " ") + (string.IsNullOrEmpty(filePath) ? "" : " + " + filePath + " (" + mimeType + ")"));
    }
}
