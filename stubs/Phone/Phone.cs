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
using Syncfusion.SfChart.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.SfRangeSlider.XForms;
using Syncfusion.XForms.Buttons;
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
            // ... and so are its timers (a page's poll that runs for as long as its app does).
            HeadlessPlatform.Reset();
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
                Tabs(page);
                Walk(page);
            }
            return Lines;
        }

        // The tabs of each tabbed page the shown page sits in, one line each; a tap shows that tab.
        void Tabs(Page page)
        {
            for (var child = page; child?.Parent is Page parent; child = parent)
                if (parent is TabbedPage tabbed)
                    foreach (var tab in tabbed.Children)
                        Add($"[tab {tab.Title}{(tab == tabbed.CurrentPage ? " (shown)" : "")}]", tab, () => tabbed.CurrentPage = tab);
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
                    if (list.IsGroupingEnabled)
                        Groups(list);
                    else
                        Rows(list);
                    return;
                case SfCheckBox box:
                    Add($"[check {box.Text}: {(box.IsChecked == null ? "mixed" : box.IsChecked == true ? "on" : "off")}]", box, tap);
                    return;
                case Slider slider:
                    Add(Bar($"slider {slider.Value} ({slider.Minimum}..{slider.Maximum})", slider), slider, null);
                    return;
                case SfRangeSlider range:
                    Add(Bar($"slider {range.Value} ({range.Minimum}..{range.Maximum})", range), range, null);
                    return;
                case SfSegmentedControl segments:
                    int segment = 0;
                    foreach (var item in segments.ItemsSource?.Cast<object>() ?? new object[0])
                    {
                        int index = segment++;
                        Add($"[segment {item}{(index == segments.SelectedIndex ? " (selected)" : "")}]", segments, () => segments.SelectedIndex = index);
                    }
                    return;
                case DatePicker date:
                    Add($"[date {date.Date:yyyy-MM-dd}]", date, () => date.Focus());
                    return;
                case WebView web:
                    Add($"(web {(web.Source as UrlWebViewSource)?.Url})", web, null);
                    return;
                case SfChart chart:
                    foreach (var series in chart.Series)
                    {
                        var points = series.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                        object X(object point) => point.GetType().GetProperty(series.XBindingPath)?.GetValue(point);
                        Add($"(chart {series.Label}: {points.Count} points" + (points.Count == 0 ? ")" : $", {X(points[0])}..{X(points[points.Count - 1])})"), chart, null);
                    }
                    return;
                case Xamarin.Forms.Maps.Map map:
                    foreach (var pin in map.Pins)
                        Add($"(pin {pin.Label}{(string.IsNullOrEmpty(pin.Address) ? "" : ": " + pin.Address)})", map, null);
                    return;
            }
            // A pull-to-refresh shows its spinner above its content while it refreshes.
            if (element is SfPullToRefresh pullable && pullable.IsRefreshing)
                Add("(refreshing)", pullable, null);
            int before = Lines.Count;
            // A frame or content view can be empty (a null Content).
            foreach (var child in Children(element).Where(c => c != null))
                Walk(child);
            // A tappable layout is a line of its own, tapped as a whole, that holds its untappable texts; its
            // tappable lines (a card's delete button) follow it.
            if (tap != null)
                Gather(before, texts => new Line { Text = "[" + string.Join(" ", texts) + "]", Element = element, Tap = tap });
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
                Row(cell, () => { list.SelectedItem = items[index]; list.NotifyRowTapped(index, cell); });
            }
        }

        // A slider a finger can move is bracketed; one that lets touches through only shows its value.
        static string Bar(string text, View slider) => slider.InputTransparent || !slider.IsEnabled ? text : "[" + text + "]";

        // A grouped list: each group's header, then its rows. The rows are numbered as the list numbers them,
        // headers included, and a tap on one taps that row as a finger does.
        void Groups(ListView list)
        {
            int global = 0;
            var groups = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int g = 0; g < groups.Count; g++)
            {
                var group = groups.GetGroup(g);
                int before = Lines.Count;
                switch (group.HeaderContent)
                {
                    case TextCell textCell: Add(textCell.Text, textCell, null); break;
                    case ViewCell viewCell: Walk(viewCell.View); break;
                }
                Gather(before, texts => new Line { Text = "-- " + string.Join(" ", texts) + " --", Element = group.HeaderContent });
                global++;
                for (int i = 0; i < group.Count; i++)
                {
                    var cell = group[i];
                    int index = global++;
                    Row(cell, () => list.NotifyRowTapped(index, cell));
                }
            }
        }

        // One list row: its texts as one line that taps the row, then its own tappable lines.
        void Row(Cell cell, Action tap)
        {
            int before = Lines.Count;
            switch (cell)
            {
                case TextCell textCell:
                    Add($"[{textCell.Text} {textCell.Detail}]".Replace(" ]", "]"), cell, tap);
                    return;
                case ViewCell viewCell:
                    Walk(viewCell.View);
                    break;
            }
            Gather(before, texts => new Line { Text = "[row " + string.Join(" | ", texts) + "]", Element = cell, Tap = tap });
        }

        // The lines from before on become one line made of their untappable texts, followed by their tappable lines.
        void Gather(int before, Func<List<string>, Line> make)
        {
            var lines = Lines.Skip(before).ToList();
            Lines.RemoveRange(before, lines.Count);
            Lines.Add(make(lines.Where(l => l.Tap == null).Select(l => l.Text).ToList()));
            Lines.AddRange(lines.Where(l => l.Tap != null));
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
            bool slides = (element is Slider || element is SfRangeSlider) && !((View)element).InputTransparent && ((View)element).IsEnabled;
            if (!(element is Entry || element is Editor || element is DatePicker || slides))
                throw new ArgumentException($"{what} is not an entry, a date picker or a slider");
            double number = 0;
            if (slides && !double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                throw new ArgumentException($"{text} is not a number");
            DateTime day = default;
            if (element is DatePicker && !DateTime.TryParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out day))
                throw new ArgumentException($"{text} is not a date (yyyy-MM-dd)");
            HeadlessPlatform.BeginInvokeOnMainThread(() =>
            {
                switch (element)
                {
                    case Entry entry: entry.Text = text; entry.SendCompleted(); break;
                    case Editor editor: editor.Text = text; break;
                    case Slider slider: slider.Value = number; break;
                    // A day the calendar offers: the picker keeps it within its first and last.
                    case DatePicker date: date.Date = day; break;
                    // A finger drags the knob within the track, onto a tick when it snaps to ticks.
                    case SfRangeSlider range:
                        var value = Math.Max(range.Minimum, Math.Min(range.Maximum, number));
                        if (range.SnapsTo == SnapsTo.Ticks && range.TickFrequency > 0)
                            value = Math.Min(range.Maximum, range.Minimum + Math.Round((value - range.Minimum) / range.TickFrequency) * range.TickFrequency);
                        range.Value = value;
                        break;
                }
            });
            Wait(0.2);
        }

        // A finger pulls the view down (the nearest one around the line that follows a pan, as a pull-to-refresh
        // does) by 200 units, about a third of the screen, and lets go.
        public void Pull(string what)
        {
            Element element = Find(what).Element;
            while (element != null && !(element is View v && v.GestureRecognizers.OfType<PanGestureRecognizer>().Any()))
                element = element.Parent;
            if (!(element is View view))
                throw new ArgumentException($"nothing to pull at {what}");
            HeadlessPlatform.BeginInvokeOnMainThread(() =>
            {
                foreach (var pan in view.GestureRecognizers.OfType<PanGestureRecognizer>().ToList())
                {
                    pan.SendPanStarted(view, 1);
                    pan.SendPan(view, 0, 200, 1);
                    pan.SendPanCompleted(view, 1);
                }
            });
            Wait(0.5);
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
