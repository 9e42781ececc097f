/*
 * A single message overlay that shows or hides through a CanvasGroup's alpha and raycast blocking
 * while staying active. A static Instance gives global access.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.SimpleAndroidNotifications.Helpers
{
    public class Popup : MonoBehaviour
    {
        public CanvasGroup CanvasGroup;
        public Text Message;
        public static Popup Instance;

        public void Awake()
        {
            // The last Popup to awake becomes Instance.
            Instance = this;
        }

        public void ShowMessage(string pattern, params object[] args)
        {
            // Formatting runs only when arguments are given, so braces in a lone message are shown
            // as written.
            if (args.Length > 0) pattern = string.Format(pattern, args);
            Message.text = pattern;

            CanvasGroup.blocksRaycasts = true;
            CanvasGroup.alpha = 1;
        }
        
        public void Hide()
        {
            CanvasGroup.blocksRaycasts = false;
            CanvasGroup.alpha = 0;
        }
    }
}
