// Stand-in for the Android.Content part of Mono.Android (not served): only the members Dalvotra calls.
using System;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";
        public const string BluetoothService = "bluetooth";

        // The phone's system services: one of each for the whole process; unknown names answer null.
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case BluetoothService: return global::Android.Bluetooth.BluetoothManager.Instance;
                case WifiService: return global::Android.Net.Wifi.WifiManager.Instance;
                default: return null;
            }
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        // An implicit intent, as a browser sends for a link (e.g. the OAuth redirect).
        public Intent(string action, global::Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }
        public global::Android.Net.Uri Data { get; }
        public ActivityFlags Flags { get; private set; }
        internal Type Component { get; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTop = 1
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
    }
}
