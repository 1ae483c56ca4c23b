using ElneTro.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace ElneTro.ViewModels
{
    /// <summary>
    /// The part of a Places prediction that names the place.
    /// </summary>
    public class StructuredFormatting
    {
        public string main_text { get; set; }
    }

    /// <summary>
    /// One suggestion of the city search, as the Places autocomplete answers it.
    /// </summary>
    public class PlacePrediction
    {
        public string description { get; set; }
        public string place_id { get; set; }
        public StructuredFormatting structured_formatting { get; set; }
        public Color SuggestionTypeColor { get; set; } = Color.Blue;
    }

    /// <summary>
    /// Map of every location. No location is loaded, so FirstCameraUpdate fits the camera to all
    /// of them. The search bar looks up cities through the Places API and moves the map there.
    /// </summary>
    public class GMapViewModel : AboutDetailViewModel
    {
        private string searchBarText;

        public string SearchBarText { get => searchBarText; set => SetProperty(ref searchBarText, value); }

        public ObservableCollection<PlacePrediction> PlaceSearchAutoComplete { get; }

        public Command AddressSearchCommand { get; }

        public Command<PlacePrediction> PlacePredictionSelectCommand { get; }

        public GMapViewModel()
        {
            Title = "Select a location";
            PlaceSearchAutoComplete = new ObservableCollection<PlacePrediction>();
            AddressSearchCommand = new Command(async () => await SearchPlaces());
            PlacePredictionSelectCommand = new Command<PlacePrediction>(async p => await SelectPlace(p));
        }

        /// <summary>
        /// Pins every location, with its RemoteJson in Tag for the info window. Red marks a
        /// location flagged preferred, blue the rest, as on the detail page.
        /// </summary>
        public new async void OnAppearing()
        {
            var locations = await RemoteDataStore.GetAsync(true);

            Map.Pins.Clear();
            foreach (var item in locations)
            {
                var pin = new Pin()
                {
                    Label = item.LocationName,
                    Position = new Position(Convert.ToDouble(item.Lat, CultureInfo.InvariantCulture), Convert.ToDouble(item.Lon, CultureInfo.InvariantCulture)),
                    Type = PinType.Place,
                    Tag = item
                };

                if (item.PreferredLocation)
                {
                    pin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Red);
                }
                else
                {
                    pin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.Blue);
                }

                Map.Pins.Add(pin);
            }
        }

        /// <summary>
        /// Fills PlaceSearchAutoComplete with the Places suggestions for SearchBarText.
        /// </summary>
        async Task SearchPlaces()
        {
            PlaceSearchAutoComplete.Clear();

            if (string.IsNullOrWhiteSpace(SearchBarText))
                return;

            try
            {
                var json = await HttpGetPlaces("autocomplete/json?input=" + Uri.EscapeDataString(SearchBarText) + "&key=" + App.GoogleApiKey);
                var predictions = json["predictions"]?.ToObject<List<PlacePrediction>>();

                if (predictions == null)
                    return;

                foreach (var prediction in predictions)
                {
                    PlaceSearchAutoComplete.Add(prediction);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes the suggestion list and moves the map to the chosen place.
        /// </summary>
        async Task SelectPlace(PlacePrediction prediction)
        {
            if (prediction == null)
                return;

            PlaceSearchAutoComplete.Clear();

            try
            {
                var json = await HttpGetPlaces("details/json?place_id=" + Uri.EscapeDataString(prediction.place_id) + "&key=" + App.GoogleApiKey);
                var location = json["result"]["geometry"]["location"];
                var position = new Position((double)location["lat"], (double)location["lng"]);

                Map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(10000)), true);
            }
            catch (Exception)
            {
            }
        }

        static async Task<JObject> HttpGetPlaces(string query)
        {
            using (var httpClient = new HttpClient())
            {
                var content = await httpClient.GetStringAsync(new Uri(App.PlacesUrl + query));
                return JObject.Parse(content);
            }
        }
    }
}
