using ElneTro.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ElneTro.Services
{
    /// <summary>
    /// The locations LoadData last saved in Settings.SavedJson, each with its distance from the
    /// user. Every call finishes at once from what is saved, so callers may block on Result on the
    /// main thread.
    /// </summary>
    public class RemoteDataStore : IRemoteDataStore<RemoteJson>
    {
        /// <summary>
        /// forceRefresh changes nothing: the saved locations are read on every call.
        /// </summary>
        public Task<IEnumerable<RemoteJson>> GetAsync(bool forceRefresh = false)
        {
            return Task.FromResult<IEnumerable<RemoteJson>>(LoadLocations());
        }

        public Task<RemoteJson> GetAsync(string id)
        {
            return Task.FromResult(LoadLocations().FirstOrDefault(s => s.Id == id));
        }

        /// <summary>
        /// Reads the saved locations and works out DistanceFromMe, in miles, from Settings.Location.
        /// With no position saved, every distance stays 0.
        /// </summary>
        List<RemoteJson> LoadLocations()
        {
            var items = new List<RemoteJson>();

            if (!string.IsNullOrEmpty(Settings.SavedJson))
                items = JsonConvert.DeserializeObject<List<RemoteJson>>(Settings.SavedJson) ?? items;

            var myLocation = GetMyLocation();
            if (myLocation == null)
                return items;

            foreach (var item in items)
            {
                try
                {
                    var location = new Location(Convert.ToDouble(item.Lat, CultureInfo.InvariantCulture), Convert.ToDouble(item.Lon, CultureInfo.InvariantCulture));
                    item.DistanceFromMe = Location.CalculateDistance(myLocation, location, DistanceUnits.Miles);
                }
                catch (Exception)
                {
                }
            }

            return items;
        }

        /// <summary>
        /// Settings.Location holds the user's position as Location.ToString gives it,
        /// "Latitude: x, Longitude: y". Returns null when nothing usable is saved.
        /// </summary>
        Location GetMyLocation()
        {
            if (string.IsNullOrEmpty(Settings.Location))
                return null;

            try
            {
                var coords = Settings.Location.Split(',');
                return new Location(Convert.ToDouble(coords[0].Replace("Latitude: ", ""), CultureInfo.InvariantCulture), Convert.ToDouble(coords[1].Replace("Longitude: ", ""), CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
