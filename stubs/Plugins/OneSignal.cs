// Stands in for the OneSignal push service: no device is registered, so GetIdsAvailable answers a null push token.
using System;
using System.Collections.Generic;

public static class OneSignal
{
    public enum LOG_LEVEL { DEBUG }

    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
    public delegate void IdsAvailable(string playerID, string pushToken);
    public delegate void OnPostNotificationSuccess(Dictionary<string, object> response);
    public delegate void OnPostNotificationFailure(Dictionary<string, object> response);

    public const string UserId = "onesignal-stand-in-user";

    // What was asked, for tests.
    public static int idsAvailableRequests;                        // GetIdsAvailable calls (a local push asked)

    public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate) { }

    public static void SetLogLevel(LOG_LEVEL inLogLevel, LOG_LEVEL inVisualLevel) { }

    public static void EnableInAppAlertNotification(bool enable) { }

    public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
    {
        idsAvailableRequests++;
        inIdsAvailableDelegate(UserId, null);
    }

    // Never reached by the game (the push token is null); kept and answered as sent.
    public static void PostNotification(Dictionary<string, object> data, OnPostNotificationSuccess inOnPostNotificationSuccess, OnPostNotificationFailure inOnPostNotificationFailure)
    {
        if (inOnPostNotificationSuccess != null) inOnPostNotificationSuccess(new Dictionary<string, object> { { "id", "stand-in" } });
    }
}
