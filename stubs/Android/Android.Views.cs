// Stand-in for Android.Views, Android.Widget, Android.Graphics and Android.Manifest of Mono.Android
// (not served): only the members Dalvotra calls. Nothing is drawn.
using System;
using Android.Content;
using Android.Content.Res;

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        AdjustPan = 0x20,
        AdjustNothing = 0x30
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    // The activity's window: there is no screen to keep on or keyboard to adjust for.
    public class Window : Java.Lang.Object
    {
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }

        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources { get; } = new Resources();

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }
    }
}

namespace Android.Widget
{
    public class Button : Android.Views.View
    {
        public Button(Context context) : base(context)
        {
        }
    }
}

namespace Android.Graphics
{
    // A colour as ARGB; converts to the int Android APIs take.
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            argb = (a << 24) | (r << 16) | (g << 8) | b;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static implicit operator int(Color color) => color.argb;

        // "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            if (colorString == null || colorString.Length < 7 || colorString[0] != '#')
                throw new ArgumentException("Unknown color", nameof(colorString));
            uint value = Convert.ToUInt32(colorString.Substring(1), 16);
            if (colorString.Length == 7)
                value |= 0xFF000000;
            else if (colorString.Length != 9)
                throw new ArgumentException("Unknown color", nameof(colorString));
            return new Color(unchecked((int)value));
        }
    }

    // An image: which resource it came from, and its size in pixels.
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId, int width, int height)
        {
            ResourceId = resourceId;
            Width = width;
            Height = height;
        }

        internal int ResourceId { get; }
        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.ResourceId, dstWidth, dstHeight);
    }

    public static class BitmapFactory
    {
        // The resource's pixels are not read here: the bitmap knows its resource id only.
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(id, 0, 0);
    }
}

// Namespaces 002 imports without using anything from them.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
    }
}
