// Stand-in for the Plugin.FirebasePushNotification package (not served): only the members
// Dalvotra calls that are not Android-typed (FirebasePushNotificationManager, whose Initialize
// takes an Android Context, belongs to the Android stand-in). No push service reaches this
// phone, so OnNotificationReceived is never raised.
using System;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new NoPushNotifications();
    }

    internal sealed class NoPushNotifications : IFirebasePushNotification
    {
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
    }
}
