using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
/// <summary>
/// Custom renderer that just sets the buttons to have no padding.  This is to get the customization we need,
/// because Xamarin native cannot provide that level of flexibility in their naitve rendering.
/// </summary>

[assembly: ExportRenderer(typeof(Button), typeof(Dalvotra.Droid.CustomRenderers.NoPaddingButtonRenderer))]
namespace Dalvotra.Droid.CustomRenderers
{
    class NoPaddingButtonRenderer : ButtonRenderer
    {
        public NoPaddingButtonRenderer(Context context) : base(context)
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
