/*
 * Closes the app by casting the Forms context to an Activity and calling FinishAffinity, which
 * ends it and the activities beneath it in its task.
 */
using Android.App;
using Xamarin.Forms;
using Dalvotra;
using Dalvotra.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.CloseApplication_Android))]
namespace Dalvotra.Droid
{
    class CloseApplication_Android : ICloseApplication
    {
        public void closeApplication()
        {
            var activity = (Activity)Forms.Context;
            activity.FinishAffinity();
        }
    }
}
