/*
 * Groups seven string key names as public static fields; since they are not const, any code may
 * reassign them at run time.
 */
namespace VALMEBEX 
{
    public class Prefs
    {
        public static string SESSION_COUNT = "SessionCount";
        public static string EVENT_COUNT = "EventCount";
        public static string RATED = "Rated";
        public static string POSTPONED = "Postponed";
        public static string POSTPONE_TIME = "PostponeTime";
        public static string OPTED_OUT = "OptedOut";
        public static string APP_VERSION = "AppVersion";
    }
}
