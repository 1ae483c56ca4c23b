// Stand-in for the Xamarin.Essentials package: the device facts the app reads (version tracking,
// app and device information), for running the app off a phone.
using System;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Version tracking. Nothing in the app reads the history back, so there is nothing to keep.
    /// </summary>
    public static class VersionTracking
    {
        public static void Track()
        {
        }
    }

    /// <summary>
    /// The installed app's identity.
    /// </summary>
    public static class AppInfo
    {
        public static string PackageName => "com.elnetro.app";
    }

    /// <summary>
    /// The stand-in device: an Android phone that exists only in software.
    /// </summary>
    public static class DeviceInfo
    {
        public static string Manufacturer => "ElneTro";

        public static string Model => "Stand-in";

        public static string Name => "Stand-in phone";

        public static string Platform => "Android";

        public static string VersionString => "11";

        public static string DeviceType => "Virtual";

        public static string Idiom => "Phone";

        public static Version Version => new Version(11, 0);
    }
}
