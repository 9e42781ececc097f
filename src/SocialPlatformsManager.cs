using UnityEngine;

/// <summary>
/// Represents a prefs entry stored in the cloud save
/// </summary>
[System.Serializable]
public struct CloudPlayerPref
{
    public string Key;
    public CloudPrefType PrefType;
    public object Value;

    public CloudPlayerPref(string key, CloudPrefType prefType, object value)
    {
        this.Key = key;
        this.PrefType = prefType;
        this.Value = value;
    }
}
public enum CloudPrefType { String, Int, Float }
/// <summary>
/// Manage all the social platforms
/// </summary>
public class SocialPlatformsManager
{
    private static SocialPlatformsManager instance;
    public static SocialPlatformsManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new SocialPlatformsManager();
            }
            return instance;
        }

        private set { instance = value; }
    }

    private ISocialService service;

    /// <summary>
    /// Initializes the social platform.
    /// </summary>
    private SocialPlatformsManager()
    {
        InitSocialPlatform();
    }

    /// <summary>
    /// Initalize the social service singleton and create callbacks to retreive answer in case there is no internet connection
    /// </summary>
    void InitSocialPlatform()
    {

        Debug.Log("Social platform init");
        service = new AndroidService();
        service.Init();
        if (Social.localUser.authenticated == false && checkAnswer()) //To prevent errors
        {
            //Fix: Social.Active.Authenticate when we have no internet connection keeps checking until the social UI buttosn is clicked, so we wont allow it unless we know player has already logged in, only in such the case when no internet scenario is used the issue would happens.
            Social.localUser.Authenticate(authenticationCallback);
        }
    }

    public void OnAppStarted()
    {

    }

    public void UpdateCloudPrefs()
    {
        service.SaveGame();
    }

    public void AddPrefToCloud(string key, CloudPrefType type, object value)
    {
        if (service != null)
            service.AddPrefToCloud(new CloudPlayerPref(key, type, value));
    }

    void authenticationCallback(bool success)
    {
        Debug.Log("Social Authentication Callback " + success);
        if (success)
        {
            service.OpenGame(); //Load saved game
        }

        saveAnswer(success);
    }

    /// <summary>
    /// save the achievement answer in case there is no internet conection and states are unknow
    /// </summary>
    /// <param name="success"></param>
    void saveAnswer(bool success)
    {
        if (success)
            PlayerPrefs.SetInt("SocialServicesLogin", 1);
        else
            PlayerPrefs.SetInt("SocialServicesLogin", 0);

        PlayerPrefs.Save();
    }

    /// <summary>
    ///checks last auth saved
    /// </summary>
    /// <returns></returns>
    bool checkAnswer()
    {
        return (PlayerPrefs.GetInt("SocialServicesLogin", 1) == 1);
    }

    void OnAchievementsLoaded(UnityEngine.SocialPlatforms.IAchievement[] achievements)
    {
        if (achievements.Length > 0)
        {
            Debug.Log("Got " + achievements.Length + " achievement instances");

            string myAchievements = "My achievements:\n";
            foreach (UnityEngine.SocialPlatforms.IAchievement achievement in achievements)
            {
                myAchievements += "\t" +
                achievement.id + " " +
                achievement.percentCompleted + " " +
                achievement.completed + " " +
                achievement.lastReportedDate + "\n";
            }
            Debug.Log(myAchievements);
        }
        else
            Debug.Log("No achievements returned");

    }

    public void ResetAchievementsProgress()
    {
        service.ResetAchievementsProgress();
    }

    public void ShowAchievementsUI()
    {
        //Google does not use the call back but social does
        if (service.CheckAuthenticated())
        {
            Social.ShowAchievementsUI();
        }
        else
        {

            Social.localUser.Authenticate((bool success) =>
                {
                    authenticationCallback(success);
                    Social.ShowAchievementsUI();
                });
        }
    }

    public void ShowLeaderboardUI()
    {
        if (service.CheckAuthenticated())
        {
            Social.ShowLeaderboardUI();
        }
        else
        {

            Social.localUser.Authenticate((bool success) =>
            {
                authenticationCallback(success);
                Social.ShowLeaderboardUI();
            });
        }
    }
}
