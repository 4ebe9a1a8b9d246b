// Stand-in for the Android.OS part of Mono.Android (not served): only the members Dalvotra calls.
// The phone is Android 10 (API 29). Its shared storage is the folder $HOME/sdcard.
using System;
using System.IO;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(HomeFolder.Path, "sdcard", type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    // $HOME (each run points it at a fresh folder).
    internal static class HomeFolder
    {
        public static string Path =>
            System.Environment.GetEnvironmentVariable("HOME") ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
    }
}
