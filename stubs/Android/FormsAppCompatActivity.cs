// Stand-in for the activity and renderer types of Xamarin.Forms.Platform.Android and for
// AndroidX.AppCompat (not served): only the members Dalvotra calls. Nothing is drawn; the
// headless phone reads the Xamarin.Forms pages themselves.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : global::Android.App.Activity
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        Xamarin.Forms.Application application;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HeadlessPlatform.Activity = this;
        }

        // Makes application the running one (it is Application.Current since its constructor) and
        // shows its main page; the application is started when the activity starts (OnStart).
        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            this.application = application;
            HeadlessPlatform.Activity = this;
            HeadlessPlatform.Application = application;
            Xamarin.Forms.Application.SetCurrentApplication(application);
            VisiblePages.Update();
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            application?.SendStart();
        }

        // The application goes to sleep, which saves its Properties.
        protected internal override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        // The back button goes to the top page (top modal page, else the main page, which passes
        // it on to its detail / navigation stack); if no page handles it, the top modal page is
        // popped; with no modal page left, the activity finishes.
        public override void OnBackPressed()
        {
            var app = application;
            if (app?.MainPage != null)
            {
                var modals = app.MainPage.Navigation.ModalStack;
                var top = modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
                if (top.SendBackButtonPressed())
                    return;
                if (modals.Count > 0)
                {
                    app.MainPage.Navigation.PopModalAsync();
                    return;
                }
            }
            base.OnBackPressed();
        }
    }

    // What the screen shows: the top modal page, else the main page, down through the current
    // page of navigation and tab pages and the flyout and detail of a flyout page. When that
    // changes, the pages no longer shown get SendDisappearing and the newly shown SendAppearing,
    // as the page renderers do on a phone. Checked after everything run on the main thread.
    static class VisiblePages
    {
        static List<Page> shown = new List<Page>();

        internal static void Update()
        {
            var now = new List<Page>();
            var main = HeadlessPlatform.Application?.MainPage;
            if (main != null)
            {
                var modals = main.Navigation.ModalStack;
                Add(modals.Count > 0 ? modals[modals.Count - 1] : main, now);
            }
            var before = shown;
            shown = now;
            for (int i = before.Count - 1; i >= 0; i--)
                if (!now.Contains(before[i]))
                    before[i].SendDisappearing();
            foreach (var page in now)
                if (!before.Contains(page))
                {
                    // A page is shown at the screen's size, as its renderer lays it out.
                    if (page.Width < 0)
                        page.Layout(new Rectangle(Point.Zero, Xamarin.Forms.Device.Info.ScaledScreenSize));
                    page.SendAppearing();
                }
        }

        static void Add(Page page, List<Page> pages)
        {
            if (page == null || pages.Contains(page))
                return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    Add(navigation.CurrentPage, pages);
                    break;
                case TabbedPage tabs:
                    Add(tabs.CurrentPage, pages);
                    break;
                case CarouselPage carousel:
                    Add(carousel.CurrentPage, pages);
                    break;
                case FlyoutPage flyout:
                    Add(flyout.Flyout, pages);
                    Add(flyout.Detail, pages);
                    break;
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        protected bool AutoPackage { get; set; } = true;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.Button(Context));
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
    }
}
