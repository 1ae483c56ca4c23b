// Stand-in for the phone platform's launch of this app: the app's servers pointed at a stand-in,
// then the App created and started on the phone stand-in.
using System;
using Xamarin.Forms;

namespace ElneTro.Platform
{
    public static partial class Phone
    {
        /// <summary>
        /// Points the app's addresses at a servers' stand-in (base URL ending with "/") for a group.
        /// </summary>
        public static void UseServer(string baseUrl, string group = "96DUR")
        {
            if (!baseUrl.EndsWith("/", StringComparison.Ordinal))
            {
                baseUrl += "/";
            }

            ElneTro.App.OIDUrl = baseUrl + "locations/" + group;
            ElneTro.App.BackendUrl = baseUrl.TrimEnd('/');
            ElneTro.App.GeoIpUrl = baseUrl + "geoip/";
            ElneTro.App.PromosUrl = baseUrl + "promos/" + group;
            ElneTro.App.PlacesUrl = baseUrl + "maps/api/place/";
        }

        /// <summary>
        /// Creates the app's App on the main thread as the phone does, starts it and shows its shell.
        /// </summary>
        public static ElneTro.App Start()
        {
            return (ElneTro.App)Start(() => new ElneTro.App());
        }

        /// <summary>
        /// Opens a restaurant:// link in the running app, as the phone hands it over.
        /// </summary>
        public static void OpenLink(string url)
        {
            RunOnMain(() => ((ElneTro.App)Application.Current).DisplayTheUrl(url));
        }
    }
}
