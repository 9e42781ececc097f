using SA.iOS.Foundation;
using SA.iOS.UserNotifications;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.iOS;

using Assets.SimpleAndroidNotifications;
using Assets.SimpleAndroidNotifications.Enums;
using Assets.SimpleAndroidNotifications.Data;
using Assets.SimpleAndroidNotifications.Helpers;



public class NotificationHandler : MonoBehaviour
{

    //List NotificationSettings
    public List<NotificationSettings> Notifications;

    [Serializable]
    public class NotificationSettings
    {
        public string ID = Guid.NewGuid().ToString();

        public string Title;
        public string Body;

        //Delay breakdown
        [Header("Define time delay before showing notification")]
        public int Day;
        public int Hour;
        public int Minute;

        //Should the notification repeat?
        public bool Repeat;

        //UnityEvent to be called when notification is delivered
        public UnityEvent NotificationEvent;

        //Notification callback time in timespan
        public int CallBackDay;
        public int CallBackHour;
        public int CallBackMinute;

    }

    //Save into playerPrefs string name const
    const string notificationDeliveredSave = "Delivered";
    const string notificationScheduledSave = "Scheduled";


    private void Start()
    {
        Debug.Log("[NotificationHandler] Start");

        InitiateNotifications();
    }

    // Initiate notifications i check whether they have been delivered or if callback time already passed
    public void InitiateNotifications()
    {

        //Checking all NotificationSettings in list Notifications
        foreach (NotificationSettings notificationSetting in Notifications)
        {
            //If playerPrefs is saved as scheduled
            if (PlayerPrefs.GetString(notificationSetting.ID) == notificationScheduledSave)
            {
                //Checking if callback time has passed
                CheckDelivery(notificationSetting);
            }
            //Else if it has been delivered
            else if (PlayerPrefs.GetString(notificationSetting.ID) == notificationDeliveredSave)
            {
                Debug.Log("[NotificationHandler] notification has been delivered: " + notificationSetting.ID);
            }
            else
            {
                // Create a notification
                CreateNotificationAndroid(notificationSetting);
            }


        }

    }

    //Check if notification callback time has expired and is time to trigger
    public void CheckDelivery(NotificationSettings notification)
    {
        //Get callback date from PlayerPrefs
        string stringedDate = PlayerPrefs.GetString(notification.ID + "Date");

        DateTime savedTime = DateTime.Parse(stringedDate);

        //If the notification callback date is less than time delivert notification
        if (savedTime < DateTime.Now)
        {
            DeliverNotification(notification);
        }
            

    }

    // Invokes notification event
    public void DeliverNotification(NotificationSettings notification)
    {
        Debug.Log("[NotificationHandler] Invoked notification: " + notification.ID);

        notification.NotificationEvent.Invoke();

        SocialPlatformsManager.Instance.AddPrefToCloud(notification.ID, CloudPrefType.String, notificationDeliveredSave);

        //Set slot that the notification has been thrown into PlayerPrefs
        PlayerPrefs.SetString(notification.ID, notificationDeliveredSave);
        PlayerPrefs.Save();
    }

    // Create notification ios
    public void CreateNotificationIOS(NotificationSettings notificationSetting)
    {
        Debug.Log("[NotificationHandler] Created notification: " + notificationSetting.ID);

        //Create notification content and apply texts
        ISN_UNNotificationContent content = new ISN_UNNotificationContent();

        content.Title = notificationSetting.Title;
        content.Body = notificationSetting.Body;
        content.Sound = ISN_UNNotificationSound.DefaultSound;

        //Create notification trigger and apply times that was entered in inspector
        ISN_NSDateComponents date = new ISN_NSDateComponents
        {
            Day = notificationSetting.Day,
            Hour = notificationSetting.Hour,
            Minute = notificationSetting.Minute
        };

        ISN_UNCalendarNotificationTrigger trigger = new ISN_UNCalendarNotificationTrigger(date, notificationSetting.Repeat);

        //Add notification request to queue
        ISN_UNNotificationRequest request = new ISN_UNNotificationRequest(notificationSetting.ID, content, trigger);

        ISN_UNUserNotificationCenter.AddNotificationRequest(request, result =>
        {
            if (result.IsSucceeded)
            {

                ScheduleNotification(notificationSetting);

            } else
            {
                Debug.Log("Notification Request Failed.");
                Debug.Log($"Error: {result.Error.Message}");

                
            }

        });



    }
    // Create notification android
    public void CreateNotificationAndroid(NotificationSettings notificationSetting)
    {


        TimeSpan delay = new TimeSpan(notificationSetting.Day, notificationSetting.Hour, notificationSetting.Minute, 0);

        Debug.Log("[NotificationHandler] Android notification delay = " + delay);

        //Create notification and apply text
        var notification = new NotificationParams
        {
            Id = Assets.SimpleAndroidNotifications.Helpers.NotificationIdHandler.GetNotificationId(),
            Delay = delay,
            Title = notificationSetting.Title,
            Message = notificationSetting.Body,
            Sound = true,
            Vibrate = true,
            SmallIcon = NotificationIcon.Heart,
            SmallIconColor = new Color(0, 0.5f, 0),
            ExecuteMode = NotificationExecuteMode.Exact,
            Importance = NotificationImportance.Max,
            CallbackData = notificationSetting.ID

        };
        NotificationManager.SendCustom(notification);

        ScheduleNotification(notificationSetting);


    }


    // Save callback date and notification scheduled in PlayePrefs
    public void ScheduleNotification(NotificationSettings notificationSetting)
    {
        Debug.Log("[NotificationHandler] SendCustom with id " + notificationSetting.ID);

        //Save callback date as string

        DateTime scheduledTime = GetCallbackDate(notificationSetting);


        string stringedTime = scheduledTime.ToString("g");

        SocialPlatformsManager.Instance.AddPrefToCloud(notificationSetting.ID + "Date", CloudPrefType.String, stringedTime);


        PlayerPrefs.SetString(notificationSetting.ID + "Date", stringedTime);



        SocialPlatformsManager.Instance.AddPrefToCloud(notificationSetting.ID, CloudPrefType.String, notificationScheduledSave);
        //Set slot that the notification has been scheduled into PlayerPrefs


        PlayerPrefs.SetString(notificationSetting.ID, notificationScheduledSave);
        PlayerPrefs.Save();
    }

    //Calculate the callback date
    public DateTime GetCallbackDate(NotificationSettings notification)
    {
        //Convert inspector input to timespan
        TimeSpan timeToCallback = new TimeSpan(notification.Day, notification.Hour, notification.Minute, 0);

        //Get the callback date by combining dateTime now and the timespan
        DateTime callBackTime = DateTime.Now + timeToCallback;

        //Set variables 
        notification.CallBackDay = callBackTime.Day;
        notification.CallBackHour = callBackTime.Hour;
        notification.CallBackMinute = callBackTime.Minute;

        //Return result
        return callBackTime;
    }

    public NotificationSettings GetNotificationSettingsFromID(string id)
    {
        foreach(var notification in Notifications)
        {
            if(notification.ID == id)
            {
                return notification;
            }
        }

        return null;
    }

}
