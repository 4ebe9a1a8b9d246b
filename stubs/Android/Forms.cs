// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android (not served): Init installs a
// headless Xamarin.Forms platform (main-thread queue, timers, named sizes, system styles, and
// Application.Properties kept in $HOME/.dalvotra/properties.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static global::Android.Content.Context context;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context => context;

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            context = activity;
            HeadlessPlatform.MakeCurrentThreadMain();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, PropertiesFile>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !HeadlessPlatform.IsMainThread;

        /// <summary>
        /// RequestedTheme is always Light in this stub. On Android it follows the system's dark
        /// theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => HeadlessPlatform.BeginInvokeOnMainThread(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => HeadlessPlatform.StartTimer(interval, callback);

        public Ticker CreateTicker() => new QueueTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Fixed sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // These sizes ignore targetElementType and useOldSizes. Xamarin.Forms on Android uses
            // those arguments to pick different sizes for some element types and for the older
            // size set.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return null;
                var stream = new MemoryStream();
                await response.Content.CopyToAsync(stream).ConfigureAwait(false);
                stream.Position = 0;
                return stream;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        // No browser here: the request is written to the log and kept in HeadlessPlatform.Opened.
        public void OpenUriAction(Uri uri)
        {
            Console.WriteLine("Android stand-in: open " + uri);
            lock (HeadlessPlatform.Opened)
                HeadlessPlatform.Opened.Add(uri);
        }

        public void QuitApplication() => HeadlessPlatform.Activity?.Finish();

        // Nothing is drawn: a view with text asks for its text's size at its font size, any other for nothing.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
            if (text == null)
                return new SizeRequest(new Size(0, 0));
            double fontSize = (double)view.GetValue(Label.FontSizeProperty);
            var size = new Size(text.Length * fontSize * 0.5, fontSize * 1.2);
            if (!double.IsPositiveInfinity(widthConstraint) && size.Width > widthConstraint)
                size = new Size(widthConstraint, Math.Ceiling(size.Width / Math.Max(widthConstraint, 1)) * fontSize * 1.2);
            return new SizeRequest(size);
        }
    }

    // Animation frames come from the main-thread queue, every 16 ms of real time.
    sealed class QueueTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            HeadlessPlatform.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (!enabled)
                    return false;
                SendSignals(-1);
                return enabled;
            }, platform: true);
        }

        protected override void DisableTimer() => enabled = false;
    }

    // A 1080 x 1920 phone at 420 dpi.
    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These sizes are fixed and do not change with rotation. On a device they follow the
        /// display and swap width and height in landscape. ScaledScreenSize works out to about
        /// 411.4 x 731.4 (1080 / 2.625 and 1920 / 2.625).
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
        public override double ScalingFactor => 2.625;
    }

    sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources["TitleStyle"] = LabelStyle(24);
            resources["SubtitleStyle"] = LabelStyle(16);
            resources["BodyStyle"] = LabelStyle(16);
            resources["CaptionStyle"] = LabelStyle(12);
            resources["ListItemTextStyle"] = LabelStyle(16);
            resources["ListItemDetailTextStyle"] = LabelStyle(14);
            return resources;
        }

        static Style LabelStyle(double fontSize) =>
            new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
    }

    // Application.Properties in $HOME/.dalvotra/properties.xml (types kept, as Android's
    // DataContract file does).
    sealed class PropertiesFile : IDeserializer
    {
        static string FilePath => Path.Combine(global::Android.OS.HomeFolder.Path, ".dalvotra", "properties.xml");

        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
                return Task.FromResult<IDictionary<string, object>>(null);
            using (var stream = File.OpenRead(FilePath))
                return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)Serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var temp = FilePath + ".tmp";
            using (var stream = File.Create(temp))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            File.Move(temp, FilePath);
            return Task.CompletedTask;
        }
    }

    // The application's isolated storage: $HOME/.dalvotra/store.
    sealed class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(global::Android.OS.HomeFolder.Path, ".dalvotra", "store", path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
