// Stand-in for the phone: it plays Android's part and no more (creates the project's MainApplication and
// MainActivity and calls their OnCreate, then runs the main-thread queue), and it is the screen and the finger:
// it prints what is visible as numbered text lines and taps, types, picks and presses back on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Dalvotra.Phone
{
    public class Phone
    {
        // One line of the screen and the element it stands for.
        public class Line
        {
            public string Text;
            public Element Element;
            public Action Tap;
            public override string ToString() => Text;
        }

        public List<Line> Lines { get; private set; } = new List<Line>();

        // Starts the app as Android does: the application, then the launcher activity. The Bluetooth LE
        // devices that DALVOTRA_BLE names are within reach.
        public void Start()
        {
            // A new process: the Bluetooth connections of an earlier one are gone (and what the app did about it ends).
            if (Android.Bluetooth.BluetoothGatt.DropAll() > 0)
                Wait(3);
            // Android gives each app a files folder (SpecialFolder.Personal, where the app keeps its SQLite file);
            // here it is $HOME/Documents, and .NET answers "" for it (the working folder) until it exists.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Peripherals.Nearby.Update();
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                PopupNavigation.Instance.PopAllAsync(false);
            HeadlessPlatform.BeginInvokeOnMainThread(() =>
            {
                var app = new Droid.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                new Instrumentation().CallApplicationOnCreate(app);
                var activity = new Droid.MainActivity();
                new Instrumentation().CallActivityOnCreate(activity, null);
                new Instrumentation().CallActivityOnStart(activity);
            });
            Wait(1);
        }

        // The user leaves the app: the activity stops and the app goes to sleep.
        public void Stop()
        {
            HeadlessPlatform.BeginInvokeOnMainThread(() => new Instrumentation().CallActivityOnStop(HeadlessPlatform.Activity));
            Wait(0.5);
        }

        public void Wait(double seconds) => HeadlessPlatform.Pump(TimeSpan.FromSeconds(seconds));

        // What is on screen: the top popup, else the top modal page, else the current page.
        public Page Current
        {
            get
            {
                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                    return popups[popups.Count - 1];
                var main = HeadlessPlatform.Application?.MainPage;
                if (main == null)
                    return null;
                var modals = main.Navigation.ModalStack;
                return Visible(modals.Count > 0 ? modals[modals.Count - 1] : main);
            }
        }

        static Page Visible(Page page)
        {
            switch (page)
            {
                case MasterDetailPage md: return Visible(md.IsPresented ? md.Master : md.Detail);
                case NavigationPage nav: return Visible(nav.CurrentPage);
                case TabbedPage tabs: return Visible(tabs.CurrentPage ?? tabs.Children.FirstOrDefault());
                default: return page;
            }
        }

        public List<Line> Screen()
        {
            Lines = new List<Line>();
            var page = Current;
            if (page != null)
            {
                Add("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title), page, null);
                Walk(page);
            }
            return Lines;
        }

        public string Show() => string.Join("\n", Screen().Select((l, i) => $"{i,3} {l.Text}"));

        void Add(string text, Element element, Action tap) =>
            Lines.Add(new Line { Text = text.Replace("\r", " ").Replace("\n", " "), Element = element, Tap = tap });

        static Action Tapper(View view)
        {
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                return null;
            return () => taps.ForEach(t => t.SendTapped(view));
        }

        void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var view = element as View;
            var tap = view == null ? null : Tapper(view);
            switch (element)
            {
                case Button button:
                    Add($"[{button.Text}]", button, () => Press(button));
                    return;
                case ImageButton imageButton:
                    Add($"[image {Name(imageButton.Source)}]", imageButton, () => Press(imageButton));
                    return;
                case Label label:
                    var text = label.Text ?? string.Concat(label.FormattedText?.Spans.Select(s => s.Text) ?? new string[0]);
                    if (!string.IsNullOrWhiteSpace(text) || tap != null)
                        Add(tap != null ? $"[{text}]" : text, label, tap);
                    return;
                case Entry entry:
                    Add($"[entry {entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text)}]", entry, () => entry.Focus());
                    return;
                case Editor editor:
                    Add($"[editor {editor.Placeholder}: {editor.Text}]", editor, () => editor.Focus());
                    return;
                case Switch toggle:
                    Add($"[switch {(toggle.IsToggled ? "on" : "off")}]", toggle, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case Picker picker:
                    Add($"[picker {picker.Title}: {picker.SelectedItem}]", picker, () => picker.Focus());
                    return;
                case Image image:
                    if (tap != null)
                        Add($"[image {Name(image.Source)}]", image, tap);
                    return;
                case ListView list:
                    Rows(list);
                    return;
            }
            int before = Lines.Count;
            // A frame or content view can be empty (a null Content).
            foreach (var child in Children(element).Where(c => c != null))
                Walk(child);
            // A tappable layout is a line of its own, tapped as a whole, that holds its untappable texts; its
            // tappable lines (a card's delete button) follow it.
            if (tap != null)
            {
                var texts = Lines.Skip(before).Where(l => l.Tap == null).Select(l => l.Text).ToList();
                var tappable = Lines.Skip(before).Where(l => l.Tap != null).ToList();
                Lines.RemoveRange(before, Lines.Count - before);
                Add("[" + string.Join(" ", texts) + "]", element, tap);
                Lines.AddRange(tappable);
            }
        }

        // A finger on an enabled button: down raises Pressed, up raises Released, then Clicked.
        static void Press(IButtonController button)
        {
            if (!((VisualElement)button).IsEnabled)
                return;
            button.SendPressed();
            button.SendReleased();
            button.SendClicked();
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ContentPage page: return new Element[] { page.Content };
                case ContentView content: return new Element[] { content.Content };
                case ScrollView scroll: return new Element[] { scroll.Content };
                case Layout layout: return layout.Children;
                default: return ((IElementController)element).LogicalChildren;
            }
        }

        void Rows(ListView list)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            for (int i = 0; i < items.Count; i++)
            {
                var cell = list.TemplatedItems[i];
                int index = i;
                Action tap = () => { list.SelectedItem = items[index]; list.NotifyRowTapped(index, cell); };
                int before = Lines.Count;
                switch (cell)
                {
                    case TextCell textCell:
                        Add($"[{textCell.Text} {textCell.Detail}]".Replace(" ]", "]"), cell, tap);
                        continue;
                    case ViewCell viewCell:
                        Walk(viewCell.View);
                        break;
                }
                var texts = Lines.Skip(before).Where(l => l.Tap == null).Select(l => l.Text).ToList();
                Lines.RemoveAll(l => Lines.IndexOf(l) >= before && l.Tap == null);
                Lines.Insert(before, new Line { Text = "[row " + string.Join(" | ", texts) + "]", Element = cell, Tap = tap });
            }
        }

        // A file image by its file name; a resource image by the resource name its loader holds.
        static string Name(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case StreamImageSource stream: return Captured(stream.Stream?.Target);
                default: return source?.ToString() ?? "";
            }
        }

        // The strings a loader's closure captured, through the closures it wraps.
        static string Captured(object target)
        {
            if (target == null)
                return "";
            var fields = target.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return string.Join(" ", fields.Select(f => f.GetValue(target)).Select(v => v is string text ? text : v is Delegate d ? Captured(d.Target) : "").Where(t => t != ""));
        }

        Line Find(string what)
        {
            Screen();
            if (int.TryParse(what, out int n) && n >= 0 && n < Lines.Count)
                return Lines[n];
            return Lines.FirstOrDefault(l => l.Tap != null && l.Text.Trim('[', ']') == what)
                ?? Lines.FirstOrDefault(l => l.Tap != null && l.Text.Contains(what))
                ?? throw new ArgumentException($"nothing on screen to tap: {what}");
        }

        public void Tap(string what)
        {
            var line = Find(what);
            if (line.Tap == null)
                throw new ArgumentException($"line {what} can't be tapped: {line.Text}");
            HeadlessPlatform.BeginInvokeOnMainThread(line.Tap);
            Wait(0.5);
        }

        public void Type(string what, string text)
        {
            var element = Find(what).Element;
            HeadlessPlatform.BeginInvokeOnMainThread(() =>
            {
                switch (element)
                {
                    case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                    case Editor editor: editor.Text = text; break;
                    default: throw new ArgumentException($"{what} is not an entry");
                }
            });
            Wait(0.2);
        }

        public void Pick(string what, string item)
        {
            if (!(Find(what).Element is Picker picker))
                throw new ArgumentException($"{what} is not a picker");
            var items = picker.ItemsSource != null ? picker.ItemsSource.Cast<object>().Select(o => picker.ItemDisplayBinding == null ? o?.ToString() : o?.ToString()).ToList() : picker.Items.ToList();
            int index = items.IndexOf(item);
            if (index < 0)
                throw new ArgumentException($"{item} is not in the picker: {string.Join(", ", items)}");
            HeadlessPlatform.BeginInvokeOnMainThread(() => picker.SelectedIndex = index);
            Wait(0.3);
        }

        // The hardware back button: a popup gets it first and closes unless it handles it.
        public void Back()
        {
            HeadlessPlatform.BeginInvokeOnMainThread(() =>
            {
                var popups = PopupNavigation.Instance.PopupStack;
                if (popups.Count > 0)
                {
                    if (!popups[popups.Count - 1].SendBackButtonPressed())
                        PopupNavigation.Instance.PopAsync();
                }
                else
                    HeadlessPlatform.Activity.OnBackPressed();
            });
            Wait(0.5);
        }
    }
}
