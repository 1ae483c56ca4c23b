using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElneTro.Services;
using ElneTro.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Plugin.Connectivity;

namespace ElneTro
{
    public partial class App : Application
    {
        //used for url deeplink incase we need to do async nonsense
        public static string OpenedURL { get; set; }

        /// <summary>
        /// Obnovel main google API Key
        /// </summary>
        public const string GoogleApiKey = "YOUR_GOOGLE_API_KEY";

        /// <summary>
        /// Main website url. Do not change this.
        /// </summary>
        public const string MenuBaseUrl = "https://menu.restaurant.example/";

        /// <summary>
        /// Main website url. Do not change this.
        /// </summary>
        public const string OrderBaseUrl = "https://order.restaurant.example/";

        /// <summary>
        /// The url used for the API
        /// </summary>
        public static string OIDUrl { get; set; } = "https://api.restaurant.example/locations/96DUR";

        /// <summary>
        /// The backend that takes the token reports and answers the validity check
        /// </summary>
        public static string BackendUrl { get; set; } = "https://backend.example";

        /// <summary>
        /// The geo-IP service that gives the position of the device's IP address
        /// </summary>
        public static string GeoIpUrl { get; set; } = "https://json.geoiplookup.io/";

        /// <summary>
        /// The url of the group's deals
        /// </summary>
        public static string PromosUrl { get; set; } = "https://api.restaurant.example/promos/96DUR";

        /// <summary>
        /// The Google Places API, used by the map's city search
        /// </summary>
        public static string PlacesUrl { get; set; } = "https://maps.googleapis.com/maps/api/place/";

        /// <summary>
        /// This is the resolve for a class that allows any platform to work
        /// </summary>
        public App ()
        {
            InitializeComponent();

            // Both stores are registered before MainPage is built, because the AppShell
            // constructor starts LoadData, which resolves the remote store through
            // DependencyService.
            DependencyService.Register<RemoteDataStore>();
            DependencyService.Register<RemotePromosDataStore>();

            MainPage = new AppShell();
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        protected override void OnStart ()
        {
        }

        /// <summary>
        /// Do nothing
        /// </summary>
        protected override void OnSleep ()
        {
        }

        /// <summary>
        /// if the user launches from a background state, reattempt a data load
        /// </summary>
        protected override void OnResume ()
        {
            // This assumes MainPage is still the AppShell set in the constructor.
            var shell = (AppShell)this.MainPage;
            shell.LoadData();
        }

        /// <summary>
        /// Strips off the extraneous junk and goes to OrderPage
        /// </summary>
        /// <param name="url"></param>
        public void DisplayTheUrl (string url)
        {
            url = url.Replace("restaurant://", "");
            // Escaped, so that the address's own query and escapes reach LoadedURL whole.
            Shell.Current.GoToAsync("//OrderPage?LoadedURL=" + Uri.EscapeDataString(url));
        }
    }
}
