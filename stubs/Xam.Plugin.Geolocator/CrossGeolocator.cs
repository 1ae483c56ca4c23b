// Stand-in for the Xam.Plugin.Geolocator package: whether location services are available and
// on, which follows the device stand-in's position fix (Xamarin.Essentials.Geolocation.Fix).
using Xamarin.Essentials;

namespace Plugin.Geolocator
{
    /// <summary>
    /// Location services of the device.
    /// </summary>
    public interface IGeolocator
    {
        bool IsGeolocationAvailable { get; }

        bool IsGeolocationEnabled { get; }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossGeolocator
    {
        static readonly IGeolocator current = new DeviceGeolocator();

        public static bool IsSupported => true;

        public static IGeolocator Current => current;

        sealed class DeviceGeolocator : IGeolocator
        {
            public bool IsGeolocationAvailable => Geolocation.Fix != null;

            public bool IsGeolocationEnabled => Geolocation.Fix != null;
        }
    }
}
