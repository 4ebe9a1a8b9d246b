using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Ants;
using Ants.Droid;
/// <summary>
/// Custom renderer that just sets the buttons to have no padding.  This is to get the customization we need,
/// because Xamarin native cannot provide that level of flexibility in their naitve rendering.
/// </summary>

[assembly: ExportRenderer(typeof(Button), typeof(custom))]
namespace Ants.Droid
{
    class custom : ButtonRenderer
    {
        public custom(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.SetPadding(0,0,0,0);
            }
        }
    }
}
