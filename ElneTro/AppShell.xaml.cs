/*
 * Drives the app's startup and data refresh: the constructor counts launches, registers page
 * routes, hooks connectivity changes and starts both a data load and push-notification setup.
 * LoadData is the central path. It fetches the group's locations and image URLs and a geo-IP
 * position, then resolves the device location and fills the menu and order URLs. On first run it
 * picks the closest favorite location, and it ends by checking a backend kill switch. Results are
 * kept in Settings and broadcast to pages through MessagingCenter under "ImageUrls",
 * "ChangeMenuUrl" and "ChangeOrderUrl". Push setup subscribes to topics and reports the device
 * token and client details to the backend, and notifications reload data before a NotificationPage
 * is shown.
 */
using ElneTro.Models;
using ElneTro.Services;
using ElneTro.Views;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.FirebasePushNotification;
using Plugin.Geolocator;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace ElneTro
{
    /// <summary>
    /// Main Shell Program.
    /// 
    /// Shell is drops menu that contains commonly used pages. AboutPage is the default shell.
    /// </summary>
    public partial class AppShell : Shell
    {
        public bool NavVisible { get; set; } = false;

        /// <summary>
        /// Startup code for AppShell.
        /// </summary>
        public AppShell ()
        {
            InitializeComponent();
            VersionTracking.Track();

            // Incremented on every shell construction, so LaunchTimes in the token report counts
            // launches.
            Settings.LaunchNumTimes++;

            // first run defaults to 04JUL83
            if (Settings.FirstRunDate == new DateTime(1983, 7, 4)) {
                // The sentinel date is replaced only once, so later launches keep the date of the
                // first run.
                Settings.FirstRunDate = DateTime.Now;
            }

            // register routes for the items that appear in the menu
            Routing.RegisterRoute(nameof(AboutDetailPage), typeof(AboutDetailPage));
            // Each route maps a page's class name to its type; navigating to one of these names by
            // string only works after it is registered here.
            Routing.RegisterRoute(nameof(DealsDetailPage), typeof(DealsDetailPage));
            Routing.RegisterRoute(nameof(GMapPage), typeof(GMapPage));
            Routing.RegisterRoute(nameof(AccountPage), typeof(AccountPage));
            Routing.RegisterRoute(nameof(MenuPage), typeof(MenuPage));

            shellMain.CurrentItem = shellHome;

            // Hooked before the first load, so a connection that comes up later still triggers
            // LoadData; when offline at start, this handler, OnAppearing and OnResume are the only
            // load triggers.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            // load the data
            if (CrossConnectivity.Current.IsConnected)
                LoadData();

            // Not awaited: the constructor returns while topic subscription and the token report
            // continue in the background.
            FireBase(); 
        }

        /// <summary>
        /// Subscribes to a topic named after the group, retries token registration, reports the
        /// token, then attaches handlers for received, refreshed and opened notifications.
        /// </summary>
        public async Task FireBase ()
        {         
            if (CrossFirebasePushNotification.IsSupported) {
                try {
                    var appUrl = App.OIDUrl;
                    // The topic is the last five characters of OIDUrl, e.g. a URL ending in
                    // "/locations/AB123" gives "AB123"; a URL shorter than five characters makes
                    // Substring throw into the catch below.
                    var oidtoken = appUrl.Substring(appUrl.Length - 5);

                    if (!CrossFirebasePushNotification.Current.SubscribedTopics.Contains (oidtoken)) {
                        CrossFirebasePushNotification.Current.Subscribe(oidtoken);
                    }

                    // RegisterForPushNotifications is called at most six times: count runs from 0
                    // and the loop stops once a token appears or count has reached 5 after a call;
                    // the token, possibly still empty, is then sent, and SendTokenID turns an
                    // empty one into "empty".
                    var count = 0;
                    while (true) {
                        CrossFirebasePushNotification.Current.RegisterForPushNotifications();
                        if (!string.IsNullOrEmpty(CrossFirebasePushNotification.Current.Token) || count >= 5)
                            break;

                        count++;
                    }

                    SendTokenID(CrossFirebasePushNotification.Current.Token);
                }
                catch(Exception ex)
                {
                }
            }

            // These handlers are attached whether or not the registration in the try above
            // succeeded.
            CrossFirebasePushNotification.Current.OnNotificationReceived += async (s, p) => await NotificationWhileAppOpen(s, p);
            // A refreshed token is reported at once, with the default notification time.
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) => { 
                SendTokenID(p.Token); 
            };
            CrossFirebasePushNotification.Current.OnNotificationOpened += async (s, p) => {
                // An opened notification is shown only when its data has more than one entry; the
                // args are rebuilt from p.Data so NotificationPage gets the same shape as a
                // received notification.
                if (p.Data.Count > 1)
                    await NotificationWhileAppOpen(this, new FirebasePushNotificationDataEventArgs(p.Data));
            };
        }

        /// <summary>
        /// If we get a notification while the application is open, go to the NotificationPage
        /// </summary>
        public async Task NotificationWhileAppOpen(object s, FirebasePushNotificationDataEventArgs p, bool sendtoken = true)
        {
            //This is a fix since we're only allowed to display on the main thread
            Device.BeginInvokeOnMainThread(async () => {
                // sendtoken is false only for GetClosestLocation's local notice, so that notice
                // reports no notification time to the backend.
                if(sendtoken)
                    SendTokenID(CrossFirebasePushNotification.Current.Token, DateTime.UtcNow);

                // Data is reloaded before the notification page is pushed (a load already running
                // stands for the reload).
                await LoadData();

                // Pushed modally over whatever shell page is current, after the awaited LoadData
                // above has returned.
                await Shell.Current.Navigation.PushModalAsync(new NotificationPage(p));
            });
        }

        /// <summary>
        /// Payload of the token report: SendTokenID serializes an instance with JsonConvert, so
        /// each public property becomes a JSON field whose getter runs at serialization time.
        /// </summary>
        class ClientInformation
        {
            public string TokenID { get; set; }
            public string PackageName
            {
                get {
                    try {
                        // Getters that can fail return the exception message instead of throwing,
                        // so serialization still yields a complete body.
                        return AppInfo.PackageName;
                    }
                    catch(Exception ex)
                    {
                        return ex.Message;
                    }
                }
            }
            public string Device
            {
                get
                {
                    try
                    {
                        // Seven device fields joined by "::", in the order manufacturer, model,
                        // name, platform, version string, device type and idiom.
                        return $"{DeviceInfo.Manufacturer}::{DeviceInfo.Model}::{DeviceInfo.Name}::{DeviceInfo.Platform}::{DeviceInfo.VersionString}::{DeviceInfo.DeviceType}::{DeviceInfo.Idiom}";
                    }
                    catch(Exception ex)
                    {
                        return ex.Message;
                    }
                }
            }

            public string GUID
            {
                get
                {
                    // Created once and stored in Settings, so every later report from this install
                    // carries the same GUID.
                    if(string.IsNullOrEmpty(Settings.GUID))
                    {
                        Settings.GUID = Guid.NewGuid().ToString();
                    }

                    return Settings.GUID;
                }
            }
            public string PreferredLocation => Settings.PreferredLocation;

            public string Version { get {
                    try
                    {
                        return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }
                    catch(Exception ex)
                    {
                        return ex.Message;
                    }
                } }

            public int Debug { get {
                    // Always 0 in this code.
                    return 0;
                } }

            public string LastNotificationTime { get; set; } = null;
            
            public int LaunchTimes { get
                {
                    return Settings.LaunchNumTimes;
                }
            }

            public string Location => Settings.Location;
        }

        // send our token id to the server
        protected async Task SendTokenID(string token, DateTime notification = new DateTime())
        {
            // Any failure, from building the payload to a non-success status thrown by
            // EnsureSuccessStatusCode, is swallowed, so callers never learn whether the report
            // reached the backend.
            try {
                var cfi = new ClientInformation();
                cfi.TokenID = token;

                if (string.IsNullOrEmpty(cfi.TokenID))
                    cfi.TokenID = "empty";

                // With the default parameter the time is DateTime.MinValue, formatted as
                // "0001-01-01 00:00:00"; NotificationWhileAppOpen passes the current UTC time
                // instead.
                cfi.LastNotificationTime = notification.ToString("yyyy-MM-dd HH:mm:ss");

                // The bearer value is the 8 bytes of the current UTC time from ToBinary followed
                // by the ASCII bytes of the key, Base64-encoded together, so it changes on every
                // call.
                var time = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
                var key = System.Text.Encoding.ASCII.GetBytes("YOUR_TOKEN_KEY");
                string bearer = Convert.ToBase64String(time.Concat(key).ToArray());

                // A new client per report, disposed by the using block after the POST to
                // /app/tokenidpost.php relative to BackendUrl.
                using (var httpClient = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler())) {
                    httpClient.BaseAddress = new Uri(App.BackendUrl);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearer);
                    httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(cfi), System.Text.Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync("/app/tokenidpost.php", content);

                    response.EnsureSuccessStatusCode();
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// When the shell appears, reload data if connected
        /// </summary>
        protected override async void OnAppearing()
        {
            // At start the constructor's load is usually still running here, so isLoading makes
            // this call return at once.
            base.OnAppearing();
            
            // load the data
            if (CrossConnectivity.Current.IsConnected)
                await LoadData();
        }

        /// <summary>
        /// Upon connectivity change, reload the data.
        /// 
        /// Note: This is sometimes broken. If data fails to load after connecting, try going to a site that needs connectivity.
        /// It then seems to wake up. If it still doesn't work, we have to restart the application.
        /// </summary>
        private async void Current_ConnectivityChanged (object sender, ConnectivityChangedEventArgs e)
        {
            // Only a change to connected starts a load; losing the connection does nothing.
            if (e.IsConnected) {
                await LoadData();
            }
        }

        /// <summary>
        /// True while a load runs, so that a call meanwhile (at start the constructor's and the
        /// first OnAppearing's overlap) does not load, subscribe and notify a second time.
        /// </summary>
        bool isLoading;

        /// <summary>
        /// Loads the URLs remotely
        /// 
        /// Note: before changing the data, ensure it's changed in the Settings as well.
        /// </summary>
        public async Task LoadData ()
        {
            // A second caller returns immediately without waiting for the running load, so its
            // await completes before that load has refreshed anything.
            if (isLoading)
                return;

            isLoading = true;
            try {
                string imageUrls = null;

                // The last saved response, or an empty list when nothing was saved.
                var jsons = await GetCachedData();
                if(jsons.Count() != 0 && imageUrls != null)
                {
                    imageUrls = jsons[0].OrgAppImgUrls;
                }

                // null means the request or JSON parsing failed; the checks on the list are then
                // skipped and the load continues with the location and settings steps using
                // whatever Settings already hold.
                var items = await HttpGetForJson(App.OIDUrl);
                if (items != null)
                {
                    // The "Disabled" marker comes from HttpGetForJson when the server returned
                    // exactly "[]"; the modal is shown and the load ends here, with finally
                    // clearing isLoading.
                    if(items.Count() != 0 && items[0].Id == "Disabled")
                    {
                        var page = new NotificationPage(new FirebasePushNotificationDataEventArgs( new Dictionary<string, object>
                        {
                            {"title", "Oh no!\n\nAll locations of this restaurant are disabled." },
                            {"body", "All locations of this restaurant are disabled.\n\nPlease contact the restaurant and inform them you wish to place an order via the mobile app. We apologize for any inconvenience this may cause.\n\nThe application will close after you close this page." }
                        }));

                        await Shell.Current.Navigation.PushModalAsync(page);
                        return;
                    }

                    if (items.Count() == 0)
                    {
                        // Reached when a body parses to an empty list without being the exact text
                        // "[]", e.g. "[ ]"; isLoading is cleared first because the recursive
                        // LoadData would otherwise see it set and return without loading.
                        isLoading = false;
                        if (await DisplayAlert("Error", "Invalid data was returned from the server.\n\nDo you want to retry?", "Retry", "Cancel"))
                            await LoadData();

                        return;
                    }

                    imageUrls = items[0].OrgAppImgUrls;

                    if(imageUrls != null)
                    {
                        // Sent with the string itself as sender; only pages already subscribed to
                        // "ImageUrls" at this moment receive it.
                        MessagingCenter.Send(imageUrls, "ImageUrls");
                    }

                    // When the stored favorite matches no Id in the fresh list, an empty
                    // PreferredLocation included, its topic is dropped and HasRun is reset so
                    // GetClosestLocation picks a new favorite later in this same load.
                    if(!IsValidFavorite(items))
                    {
                        if(!string.IsNullOrEmpty(Settings.PreferredLocation))
                        {
                            CrossFirebasePushNotification.Current.Unsubscribe(Settings.PreferredLocation);
                            Settings.SubscribedToLocation = false;
                        }

                        Settings.HasRun = false;
                    }
                }

                // A null result leaves Settings.GeoLocation as an earlier load stored it.
                var geoip = await HttpGetGeoJson(App.GeoIpUrl);

                if(geoip != null)
                {
                    // Converted with the invariant culture, so a value such as "33.78" reads the
                    // same on devices whose locale uses a decimal comma.
                    var loc = new Xamarin.Essentials.Location(Convert.ToDouble(geoip.Latitude, CultureInfo.InvariantCulture), Convert.ToDouble(geoip.Longitude, CultureInfo.InvariantCulture));

                    Settings.GeoLocation = loc.ToString();
                }

                // find our location
                if (!await GetLocation()) {
                    // SetAskLocation prompts only when both Location and GeoLocation are empty;
                    // otherwise it copies GeoLocation or leaves Location unchanged.
                    await SetAskLocation("GPS Timeout");
                }
                
                // setup initial settings
                if (!await FirstRunCheck())
                    throw new Exception("FirstRunCheck");

                // These two steps turn a false result into an exception, so the catch below shows
                // its retry alert with the step name, e.g. "LoadData: GetClosestLocation".
                if (!await GetClosestLocation())
                    throw new Exception("GetClosestLocation");

                // HttpGetKillSwitch returns true only for a success response whose body is exactly
                // "false\n"; then the alert is awaited and the current process's main window is
                // closed.
                if(await HttpGetKillSwitch(App.BackendUrl + "/app/isValid"))
                {
                    // user will close when this is pushed
                    await Shell.Current.DisplayAlert("A fatal error has occured", "Please contact support@backend.example for further information.\n\nThank you.", "OK");
                    System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                    System.Diagnostics.Process.GetCurrentProcess().Close();
                }
            }
            catch (Exception ex) {
                // Cleared before retrying for the same reason as the empty-list case; finally
                // clears it again once the retry returns.
                isLoading = false;
                if (await DisplayAlert("Error", "LoadData: " + ex.Message + "\n\nDo you want to retry?", "Retry", "Cancel"))
                    await LoadData();
            }
            finally {
                isLoading = false;
            }
        }

        /// <summary>
        /// Returns the remote data store
        /// </summary>
        public IRemoteDataStore<RemoteJson> RemoteDataStore => DependencyService.Get<IRemoteDataStore<RemoteJson>>();

        /// <summary>
        /// Checks the remote data to ensure that the preferred location still exists
        /// </summary>
        /// <param name="remoteJsons"></param>
        /// <returns></returns>
        private bool IsValidFavorite(List<RemoteJson> remoteJsons)
        {
            // Linear scan that returns true on the first Id equal to PreferredLocation.
            foreach(var json in remoteJsons)
            {
                if (Settings.PreferredLocation == json.Id)
                    return true;
            }

            return false;
        }

        public static async Task<bool> HttpGetKillSwitch(string url)
        {
            // Any exception, non-success status or other body yields false, so an unreachable
            // backend never leads to the close path in LoadData.
            try
            {
                var httpClient = new System.Net.Http.HttpClient();
                var uri = new Uri(url);
                System.Net.Http.HttpResponseMessage response = await httpClient.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    if(content == "false\n")
                    {
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                return false;
            }

            return false;
        }

        public static async Task<GeoIP> HttpGetGeoJson(string url)
        {
            // Stays null on a non-success status, a network error or JSON that fails to parse.
            GeoIP result = null;

            try
            {
                var httpClient = new System.Net.Http.HttpClient();
                var uri = new Uri(url);
                System.Net.Http.HttpResponseMessage response = await httpClient.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    result = JsonConvert.DeserializeObject<GeoIP>(content);
                }
            }
            catch(Exception ex)
            {
                
            }
            
            return result;
        }

        /// <summary>
        /// If we don't have an internet connection, get the last JSON we loaded
        /// </summary>
        public static async Task<List<RemoteJson>> GetCachedData()
        {
            List<RemoteJson> result = new List<RemoteJson>();

            // Returns an empty list rather than null when nothing was saved, so callers can use
            // Count() without a null check.
            if (string.IsNullOrEmpty(Settings.SavedJson))
                return result;

            result = JsonConvert.DeserializeObject<List<RemoteJson>>(Settings.SavedJson);
            return result;
        }

        /// <summary>
        /// Perform an http get for a specific url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static async Task<List<RemoteJson>> HttpGetForJson (string url)
        {
            using (var httpClient = new System.Net.Http.HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                List<RemoteJson> result = null;

                try {
                    using (var response = await httpClient.GetAsync(new Uri(url))) {
                        using (var content = response.Content) {
                            var str = await content.ReadAsStringAsync();
                            // Parsing comes before saving, so a body that fails to parse throws
                            // into the catch and leaves the previous SavedJson in place, while any
                            // parsable body is saved, "[]" included.
                            result = JsonConvert.DeserializeObject<List<RemoteJson>>(str);
                            Settings.SavedJson = str;

                            // this happens when a restaurant is disabled
                            if (str == "[]")
                            {
                                return new List<RemoteJson>
                                {
                                    new RemoteJson{ Id = "Disabled" }
                                };
                            }
                        }
                    }
                }
                catch (Exception ex) {
                }
                // null when the request or parsing failed, which LoadData treats as no fresh data.
                return result;
            }
        }

        /// <summary>
        /// On the first run, set the url to our initial site based on the remote JSON
        /// </summary>
        public async Task<bool> FirstRunCheck()
        {
            try {
                // An empty result makes the [0] index below throw, which returns false and makes
                // LoadData show its retry alert.
                var remInfo = await RemoteDataStore.GetAsync(true);

                // Only the first item's OrgUrl is used; e.g. an OrgUrl of "abc" gives MenuBaseUrl
                // + "abc" and OrderBaseUrl + "abc".
                var shortURL = remInfo.ToArray()[0].OrgUrl;
                var menuUrl = App.MenuBaseUrl + shortURL;
                var orderUrl = App.OrderBaseUrl + shortURL;

                // When OrgUrl is empty, both URLs are overwritten and broadcast and OrgUrl keeps the
                // group's short URL. The checks below only fill whichever URL is still empty.
                if (Settings.OrgUrl == "") {
                    MessagingCenter.Send(orderUrl, "ChangeOrderUrl");
                    Settings.MenuUrl = menuUrl;
                    MessagingCenter.Send(menuUrl, "ChangeMenuUrl");
                    Settings.OrderUrl = orderUrl;
                    Settings.OrgUrl = shortURL;
                }

                if (Settings.MenuUrl == "") {
                    Settings.MenuUrl = menuUrl;
                    MessagingCenter.Send(menuUrl, "ChangeMenuUrl");
                }

                if (Settings.OrderUrl == "") {
                    Settings.OrderUrl = orderUrl;
                    MessagingCenter.Send(orderUrl, "ChangeOrderUrl");
                }

                return true;
            }
            catch (Exception ex) {
                return false;
            }
        }

        /// <summary>
        /// Determines whether the user has location services on if on Android.
        /// </summary>
        /// <returns></returns>
        public bool IsLocationAvailable()
        {
            // Returns false instead of touching CrossGeolocator.Current on platforms the plugin
            // doesn't support.
            if (!CrossGeolocator.IsSupported)
                return false;

            return CrossGeolocator.Current.IsGeolocationAvailable;
        }

        /// <summary>
        /// Determines whether the GPS is on based on the plugin
        /// </summary>
        /// <returns></returns>
        public bool IsLocationEnabled()
        {
            if (!CrossGeolocator.IsSupported)
                return false;

            return CrossGeolocator.Current.IsGeolocationEnabled;
        }

        /// <summary>
        /// Returns true once Settings.Location holds a position from the device or from the stored
        /// geo-IP position, and false only when neither is available.
        /// </summary>
        public async Task<bool> GetLocation()
        {
            var cts = new System.Threading.CancellationTokenSource();
            // Medium accuracy with a 5-second timeout, used only when no last known position
            // exists.
            var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5));

            var status = await CheckAndRequestPermissionAsync(new LocationWhenInUse());

            // this should only return true if location services is enabled
            if (status != PermissionStatus.Granted ||
                !IsLocationAvailable() ||
                !IsLocationEnabled())
            {
                // Without permission, or with location services unavailable or off, the stored
                // geo-IP position is used as the location when there is one.
                if (Settings.GeoLocation != "")
                {
                    Settings.Location = Settings.GeoLocation;
                }
                else
                {
                    return false;
                }

                return true;
            }

            // The cached last fix is tried first because it needs no new reading; a fresh fix is
            // requested only when none exists.
            var location = await Geolocation.GetLastKnownLocationAsync();

            if (location == null)
                location = await Geolocation.GetLocationAsync(request, cts.Token);

            if (location == null)
            {
                if (Settings.GeoLocation != "")
                {
                    Settings.Location = Settings.GeoLocation;
                    return true;
                }
                return false;
            }

            // Stored as the Location's string form, the same form used for GeoLocation and for the
            // cities in SetAskLocation.
            Settings.Location = location.ToString();
            return true;
        }

        public async Task<bool> GetClosestLocation()
        {
            // Runs only while HasRun is false, i.e. on first run or after LoadData reset it for an
            // invalid favorite; otherwise returns true without changes.
            if (Settings.HasRun == false) {
                try {
                    var r = await RemoteDataStore.GetAsync(true);
                    // Ascending distance, so the first item is the nearest; DistanceFromMe comes
                    // from the data store and is not computed here.
                    r = r.OrderBy(i => i.DistanceFromMe);
                    Settings.PreferredLocation = r.ToArray()[0].Id;

                    Settings.MenuUrl = App.MenuBaseUrl + r.ToArray()[0].ShortUrl;
                    Settings.OrderUrl = App.OrderBaseUrl + r.ToArray()[0].ShortUrl;

                    // The notice is shown only when there was a choice, i.e. more than one
                    // location.
                    if (r.Count() > 1) {
                        var args = new FirebasePushNotificationDataEventArgs(new Dictionary<string, object>
                        {
                            { "title", "Your favorite location has been set to " + r.ToArray()[0].LocationName },
                            { "body", r.ToArray()[0].LocationName + " has been set as your favorite location because it is the closest location to you.\n\nIf this is not the location you wish to order from, change your favorite location on the FIND page."}
                        });
                        // The LoadData inside NotificationWhileAppOpen returns at once here,
                        // because this call runs within LoadData while isLoading is set.
                        await NotificationWhileAppOpen(this, args, false);
                    }

                    // Subscribes to the new favorite's topic; LoadData unsubscribed the old one
                    // when it found it invalid.
                    CrossFirebasePushNotification.Current.Subscribe(Settings.PreferredLocation);
                    Settings.SubscribedToLocation = true;

                    MessagingCenter.Send(Settings.MenuUrl, "ChangeMenuUrl");
                    MessagingCenter.Send(Settings.OrderUrl, "ChangeOrderUrl");
                    // Set last, so an exception in any step above leaves HasRun false and the
                    // choice is made again on the next load.
                    Settings.HasRun = true;
                }
                catch (Exception ex) {
                    return false;
                }
            }

            return true;
        }

        public async Task SetAskLocation(string title)
        {
            // if we don't have the location yet, they must not have allowed the app to use location services, so ask every load
            if (Settings.Location == "" && Settings.GeoLocation == "") {
                // Three fixed choices; any answer other than "Atlanta" or "Houston", including a
                // dismissed sheet, falls through to the Bozeman coordinates.
                var result = await DisplayActionSheet(title + ": Select a mock location:", null, null, new string[] { "Atlanta", "Houston", "Bozeman" });

                if (result == "Atlanta")
                    Settings.Location = new Xamarin.Essentials.Location(33.7841379, -84.375303).ToString();
                else if (result == "Houston")
                    Settings.Location = new Xamarin.Essentials.Location(29.7643822, -95.3556452).ToString();
                else
                    Settings.Location = new Xamarin.Essentials.Location(46.093852, -113.0850982).ToString();
            }
            else if(Settings.Location == "" && Settings.GeoLocation != "")
            {
                // A geo-IP position fills Location when no device position was stored.
                Settings.Location = Settings.GeoLocation;
            }
        }

        /// <summary>
        /// Checks and requests permission for a variety of options.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission) where T : BasePermission
        {
            // Checks the current status first, so on non-iOS platforms an already granted
            // permission skips the prompt.
            var status = await permission.CheckStatusAsync();

            // For iOS 14, the request fails the first time. This code should resolve it.
            if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major >= 14)
            {
                // the request asks with a popup in iOS14
                var pr = permission.RequestAsync();

                // probably a dirty hack, but we're waiting until the popup finishes before checking the value.
                while ((status = await permission.CheckStatusAsync()) == PermissionStatus.Unknown)
                {
                    // On iOS 14 and later the request is started without awaiting and the status
                    // is polled every 50 ms until it leaves Unknown, so the method returns only
                    // after the popup is answered.
                    await Task.Delay(50);
                }
            }
            else
            {
                // Elsewhere, the request's result replaces the checked status only when it wasn't
                // already granted.
                if (status != PermissionStatus.Granted)
                {
                    status = await permission.RequestAsync();
                }
            }

            return status;
        }
    }
}
