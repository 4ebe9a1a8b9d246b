// Stand-in for the Rg.Plugins.Popup package (not served): only the members Dalvotra calls.
// PopupNavigation keeps a real stack of popup pages; the top one is what the phone shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();
    }

    internal class PopupStackNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (stack) return stack.ToArray(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true) => OnMainThread(async () =>
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (stack)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already.");
                stack.Add(page);
            }
            if (Application.Current != null)
                page.Parent = Application.Current;
            // A popup fills the screen, as a page does, and its views, each with a renderer on a phone (platform-
            // enabled), are laid out in it, those it adds later too.
            if (page.Width < 0)
            {
                Enable(page);
                page.DescendantAdded += (sender, e) => Enable(e.Element);
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
            await page.ShowAsync();
        });

        public Task PopAsync(bool animate = true) => OnMainThread(async () =>
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0)
                    throw new InvalidOperationException("No page in the popup stack.");
                page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
            }
            await CloseAsync(page);
        });

        public Task PopAllAsync(bool animate = true) => OnMainThread(async () =>
        {
            PopupPage[] pages;
            lock (stack)
            {
                if (stack.Count == 0)
                    throw new InvalidOperationException("No page in the popup stack.");
                pages = stack.AsEnumerable().Reverse().ToArray();
                stack.Clear();
            }
            foreach (var page in pages)
                await CloseAsync(page);
        });

        public Task RemovePageAsync(PopupPage page, bool animate = true) => OnMainThread(async () =>
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (stack)
            {
                if (!stack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already.");
            }
            await CloseAsync(page);
        });

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Enable(child);
        }

        static async Task CloseAsync(PopupPage page)
        {
            await page.HideAsync();
            page.Parent = null;
        }

        // Popups are UI: work asked for from another thread runs on the main thread when a
        // platform (Forms.Init) is there; otherwise (no platform, e.g. a plain test) it runs here.
        // The work is an async lambda, so its exceptions end up in the returned task.
        static Task OnMainThread(Func<Task> work)
        {
            bool invokeRequired;
            try { invokeRequired = Device.IsInvokeRequired; }
            catch (InvalidOperationException) { invokeRequired = false; }
            if (invokeRequired)
                return Device.InvokeOnMainThreadAsync(work);
            return work();
        }
    }
}
