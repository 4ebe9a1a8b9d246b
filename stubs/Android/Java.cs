// Stand-in for the Java.* part of Mono.Android (not served): only the members Dalvotra calls.
// There is no Java VM: Java.Lang.Object is a plain .NET base class.
using System;

namespace Java.Lang
{
    // Base of every Android class; IJavaObject makes the binding interfaces (IInfoWindowAdapter,
    // IOnMapReadyCallback) implementable through it.
    public class Object : global::Android.Runtime.IJavaObject
    {
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Util
{
    // A 128-bit UUID; ToString gives the lower-case canonical form, as Java does.
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));

        internal static UUID FromGuid(Guid guid) => new UUID(guid);

        internal Guid ToGuid() => value;

        public override string ToString() => value.ToString("D");

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }
}
