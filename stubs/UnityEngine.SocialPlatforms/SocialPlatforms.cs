// Stand-in for UnityEngine.SocialPlatforms' ILocalUser and IAchievement: the local user signs in at once.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        DateTime lastReportedDate { get; }
    }

    internal class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }
        /// <summary>
        /// Sign-in always succeeds at once and calls back with true, while in Unity the result
        /// depends on the platform's social service.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Debug.Log("[Social] local user signed in");
            if (callback != null) callback(true);
        }
    }
}
