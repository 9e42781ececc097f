// Stand-in for Stan's Assets' ISN_UIActivityViewController (the iOS share sheet): there is no share sheet here; what it is
// given is recorded and printed, and it answers that the share completed.
using System;
using System.Collections.Generic;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.iOS.Social
{
    public class ISN_UIActivityViewControllerResult : SA_Result
    {
        public bool Completed { get; internal set; }
        public string ActivityType { get; internal set; }
    }

    public class ISN_UIActivityViewController
    {
        // Stand-in only: every controller presented, in order.
        public static readonly List<ISN_UIActivityViewController> StandInPresented = new List<ISN_UIActivityViewController>();

        public string Text { get; private set; }
        public List<Texture2D> Images { get; private set; }

        public ISN_UIActivityViewController() { Text = ""; Images = new List<Texture2D>(); }
        public void SetText(string text) { Text = text; }
        public void AddImage(Texture2D image) { Images.Add(image); }

        public void Present(Action<ISN_UIActivityViewControllerResult> callback)
        {
            StandInPresented.Add(this);
            Debug.Log("[Share] " + Text.Replace("\n", " ") + " (" + Images.Count + " image(s))");
            if (callback != null) callback(new ISN_UIActivityViewControllerResult { Completed = true, ActivityType = "StandIn" });
        }
    }
}
