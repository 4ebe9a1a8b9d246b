/*
 * Android side of IFileSave, registered with the Xamarin.Forms DependencyService by the assembly
 * attribute so shared code can reach it. Two methods check a runtime permission and request it
 * when missing, returning "success" or "PermissionAsked" without waiting for the user's answer.
 * SaveLog downloads a file into the public Downloads folder.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;
using System.Net;
using System.Text;
using Dalvotra;
using Dalvotra.Droid;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.FileSaver_Android))]
namespace Dalvotra.Droid
{
    public class FileSaver_Android : IFileSave
    {
        /// <summary>
        /// Only the Bluetooth permission is checked, but Bluetooth and BluetoothAdmin are both
        /// requested. Below API 23 permissions are granted at install time, so success is returned.
        /// </summary>
        public string checkBluetooth()
        {
            string[] permissions = { Manifest.Permission.Bluetooth,
          Manifest.Permission.BluetoothAdmin};
            int requestCode = 0;
            var storageWrite = Manifest.Permission.Bluetooth;

            if ((int)Build.VERSION.SdkInt >= 23)
            {
                if (ContextCompat.CheckSelfPermission(MainActivity.Instance, storageWrite) != Permission.Granted)
                {
                    //Need to grant permission
                    ActivityCompat.RequestPermissions(MainActivity.Instance, permissions, requestCode);
                    // PermissionAsked means only that the request dialog was started, so callers
                    // must check again later.
                    return "PermissionAsked";
                }
                else
                {
                    return "success";
                }
            }
            else
            {
                return "success";
            }

        }

        /// <summary>
        /// Same check as checkBluetooth, for WriteExternalStorage alone, with request code 0.
        /// </summary>
        public string check()
        {
            string[] permissions = { Manifest.Permission.WriteExternalStorage };
            int requestCode = 0;
            var storageWrite = Manifest.Permission.WriteExternalStorage;

            if ((int)Build.VERSION.SdkInt >= 23)
            {
                if (ContextCompat.CheckSelfPermission(MainActivity.Instance, storageWrite) != Permission.Granted)
                {
                    //Need to grant permission
                    ActivityCompat.RequestPermissions(MainActivity.Instance, permissions, requestCode);
                    return "PermissionAsked";
                }
                else
                {
                    return "success";
                }
            }
            else
            {
                return "success";
            }
            
        }
        
        
        public string SaveLog(string downloadUrlG)
        {
            
            // The file name is the text after the last '=', so a URL ending in ?file=log1.txt
            // gives log1.txt. With no '=', LastIndexOf returns -1 and the whole URL becomes the
            // name.
            var filename = downloadUrlG.Substring(downloadUrlG.LastIndexOf('=') + 1);
            
            var uri = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads.ToString()).AbsolutePath; // PUBLIC LOCATION FOR SAVING files
            var local_log_saved_file = uri + "/" + filename;

            var downloader = new WebClient
            {
                Encoding = Encoding.Unicode
            };
            // DownloadFile is synchronous, so the caller blocks until the file is written, and a
            // failed download throws from here.
            downloader.DownloadFile(downloadUrlG, local_log_saved_file);
            return local_log_saved_file;
        }
    }
}
