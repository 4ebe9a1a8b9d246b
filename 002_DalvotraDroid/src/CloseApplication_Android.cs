using Android.App;
using Xamarin.Forms;
using Dalvotra;
using Dalvotra.Droid;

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
