/// <summary>
/// Turns on showing notifications only for raw push notifications.
/// </summary>
public class PushManager : SharedClasses.PushManagerBase
{
    #region Constructor

    public PushManager()
    {
        onlyShowNotificationsForRawPushNotifications = true;
    }

    #endregion
}
