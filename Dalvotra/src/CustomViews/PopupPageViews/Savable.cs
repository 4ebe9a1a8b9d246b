/*
 * Base view whose Cancel and Save hooks do nothing unless overridden.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.PopupPageViews
{
    public class Savable : ContentView
    {
        public virtual void Cancel() { }
        public virtual void Save() { }
    }
}
