// How exactly a SimpleAndroidNotifications notification keeps its due time (values the project uses).
namespace Assets.SimpleAndroidNotifications.Enums
{
    public enum NotificationExecuteMode { Exact }
}
