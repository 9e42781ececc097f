// Stand-in for the SimpleAndroidNotifications plug-in's NotificationImportance (the values the project uses).
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationImportance { Max }
}
