/*
 * Registers or unregisters a push token with a global online service, and turns incoming push
 * messages into in-game notifications. The token arrives through the write-only PushToken setter;
 * both channel calls do nothing until it is set and a global settings object, service manager and
 * online user exist. Raw messages are split on '|', while other types pass only as tile messages
 * when the raw-only flag is off.
 */
using System;

namespace SharedClasses
{
    public abstract class PushManagerBase
    {
        /// <summary>
        /// When true, tile and toast messages are ignored and only raw messages create
        /// notifications.
        /// </summary>
        protected bool onlyShowNotificationsForRawPushNotifications = false;
        public enum PushNotificationTypeEnum
        {
            tile,toast,raw
        };

        private string pushtoken;
        public string PushToken{ set{pushtoken = value;} }

        public PushManagerBase()
        {
       
        }

        public void Dispose()
        {
              
        }

        public void OpenChannelAndUploadAsync()
        {
            // Each link is checked so that a missing token, settings, service manager or online
            // user skips the upload instead of throwing.
            if (pushtoken != null && GameSettings.Global != null && GameSettings.Global.ServiceManager != null && GameSettings.Global.ServiceManager.OnlineUser != null)
            {
                GameSettings gameSettings = GameSettings.Global;
                gameSettings.GlobalServicesManager.GlobalServices.AddPushNotificationChannel(pushtoken, gameSettings.ServiceManager.OnlineUserID, gameSettings.GameId, global::SolneRix.MinetixGamesServiceReference.UserServiceEnum.wp8);
            }
        }

        public void CloseChannelAndUploadAsync()
        {
            if (pushtoken != null && GameSettings.Global != null && GameSettings.Global.ServiceManager != null && GameSettings.Global.ServiceManager.OnlineUser != null)
            {
                GameSettings gameSettings = GameSettings.Global;
                gameSettings.GlobalServicesManager.GlobalServices.RemovePushNotificationChannel(pushtoken, gameSettings.ServiceManager.OnlineUserID, gameSettings.GameId, global::SolneRix.MinetixGamesServiceReference.UserServiceEnum.wp8);
            }
        }

        private void RecievedNotification(string _message, PushNotificationTypeEnum _notificationType)
        {
            if (_notificationType == PushNotificationTypeEnum.raw)
            {
                try
                {
                    // Can parse this message to retrieve expiration
                    string[] split = _message.Split('|');
                    string message = split[0];
                    // Example: "Hi|5|60|a7" gives message "Hi", showTime 5, liveTime 60, id "a7";
                    // with fewer than four fields only the text is used.
                    if (split.Length > 3)
                    {
                        // A non-numeric field throws here, and the catch below drops the whole
                        // message.
                        int showTime = Convert.ToInt32(split[1]);
                        int liveTime = Convert.ToInt32(split[2]);
                        string id = split[3];
                        if (!String.IsNullOrEmpty(message))
                            NotificationManagerBase.Global.Add(message, showTime, id, liveTime);
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(message))
                            NotificationManagerBase.Global.Add(message);
                    }
                }
                catch
                {
                    // Fail silently
                }
            }
            else if (!onlyShowNotificationsForRawPushNotifications)
            {
                // Toast messages reach this branch but create no notification.
                if (_notificationType == PushNotificationTypeEnum.tile && !String.IsNullOrEmpty(_message))
                    NotificationManagerBase.Global.Add(_message);
            }
        }
    }
}
