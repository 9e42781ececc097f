// Small icon of a SimpleAndroidNotifications notification (values the project uses).
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationIcon { Heart }
}
