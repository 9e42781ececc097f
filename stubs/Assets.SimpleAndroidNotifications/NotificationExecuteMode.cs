// Stand-in for the SimpleAndroidNotifications plug-in's NotificationExecuteMode (the values the project uses).
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationExecuteMode { Exact }
}
