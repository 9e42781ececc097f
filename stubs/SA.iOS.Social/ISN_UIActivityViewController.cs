// Stand-in for Stan's Assets' ISN_UIActivityViewController (the iOS share sheet): there is no share sheet here; what it is
// given is recorded and printed, and it answers that the share completed, or, when the setting IOS_SHARE_ERROR
// (environment variable) holds a message, that it failed with that error.
using System;
using System.Collections.Generic;
using SA.Foundation.Templates;
using UnityEngine;

namespace SA.iOS.Social
{
    public class ISN_UIActivityViewControllerResult : SA_Result
    {
        public ISN_UIActivityViewControllerResult(SA_Error error = null) : base(error) { }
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
            string error = Environment.GetEnvironmentVariable("IOS_SHARE_ERROR");
            if (callback != null) callback(string.IsNullOrEmpty(error) ? new ISN_UIActivityViewControllerResult { Completed = true, ActivityType = "StandIn" }
                : new ISN_UIActivityViewControllerResult(new SA_Error(1, error)));
        }
    }
}
