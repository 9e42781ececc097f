// Stand-in for the SimpleAndroidNotifications plug-in's NotificationIcon (the values the project uses).
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationIcon { Heart }
}
