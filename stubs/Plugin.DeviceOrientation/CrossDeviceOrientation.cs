// Stand-in for the Plugin.DeviceOrientation package (not served): only the members Dalvotra calls.
// The screen starts in portrait; LockOrientation turns it and keeps it there (CurrentOrientation).
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Portrait,
        Landscape
    }

    public interface IDeviceOrientation
    {
        DeviceOrientations CurrentOrientation { get; }
        void LockOrientation(DeviceOrientations orientation);
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static IDeviceOrientation Current { get; } = new LockedOrientation();
    }

    internal sealed class LockedOrientation : IDeviceOrientation
    {
        private volatile int orientation = (int)DeviceOrientations.Portrait;

        public DeviceOrientations CurrentOrientation => (DeviceOrientations)orientation;

        public void LockOrientation(DeviceOrientations orientation) => this.orientation = (int)orientation;
    }
}
