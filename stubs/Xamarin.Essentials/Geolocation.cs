// Stand-in for the Xamarin.Essentials package: location permission, the device's position fix
// and the Location type with its great-circle distance, for running the app off a phone.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The answer to a permission check or request.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    /// <summary>
    /// Permissions the app asks for. Location is granted unless <see cref="Refuse"/> is set.
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Set by the start program or a test: true makes the device refuse the location permission.
        /// </summary>
        public static bool Refuse { get; set; }

        /// <summary>
        /// A permission that can be checked and requested.
        /// </summary>
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        /// <summary>
        /// Location while the app is in use.
        /// </summary>
        public class LocationWhenInUse : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                return Task.FromResult(Refuse ? PermissionStatus.Denied : PermissionStatus.Granted);
            }

            public override Task<PermissionStatus> RequestAsync()
            {
                return CheckStatusAsync();
            }
        }
    }

    /// <summary>
    /// The units CalculateDistance answers in.
    /// </summary>
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    /// <summary>
    /// A point on the earth, in degrees.
    /// </summary>
    public class Location
    {
        const double EarthRadiusKilometers = 6371.0;
        const double EarthRadiusMiles = 3958.8;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Great-circle distance between two points (haversine formula).
        /// </summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            var lat1 = ToRadians(locationStart.Latitude);
            var lat2 = ToRadians(locationEnd.Latitude);
            var dLat = lat2 - lat1;
            var dLon = ToRadians(locationEnd.Longitude - locationStart.Longitude);

            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var angle = 2 * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));

            return angle * (units == DistanceUnits.Miles ? EarthRadiusMiles : EarthRadiusKilometers);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
        }

        static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }

    /// <summary>
    /// How precise a requested fix must be.
    /// </summary>
    public enum GeolocationAccuracy
    {
        Default,
        Medium
    }

    /// <summary>
    /// A request for a fresh position fix.
    /// </summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }

        public TimeSpan Timeout { get; }
    }

    /// <summary>
    /// The device's position. It has no fix unless the start program or a test gives it one.
    /// </summary>
    public static class Geolocation
    {
        /// <summary>
        /// The device's current position fix; null means no fix.
        /// </summary>
        public static Location Fix { get; set; }

        public static Task<Location> GetLastKnownLocationAsync()
        {
            return Task.FromResult(Fix);
        }

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(Fix);
        }
    }
}
