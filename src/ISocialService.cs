// The social platform service that SocialPlatformsManager drives (AndroidService implements it): sign-in, cloud save, achievements.
public interface ISocialService
{
    void Init();
    void OpenGame();
    void SaveGame();
    void AddPrefToCloud(CloudPlayerPref cloudPlayerPref);
    void ResetAchievementsProgress();
    bool CheckAuthenticated();
}
