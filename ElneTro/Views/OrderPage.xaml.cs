using ElneTro.ViewModels;
using ElneTro.Models;
using ElneTro.Services;
using Newtonsoft.Json;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Acr.UserDialogs;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections;

namespace ElneTro.Views
{
    [QueryProperty(nameof(SentUrl), nameof(SentUrl))]
    [QueryProperty(nameof(LoadedURL), nameof(LoadedURL))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : ContentPage
    {
        OrderViewModel _viewModel;
        string sentUrl;
        //Bool for popups/alerts
        bool hasShown = false;
        //Bool for injecting order form JS (to fix CSS)
        bool hasInjected = false;
        bool firstRun = false;
        public IEnumerable<RemoteJson> locations;


        /// <summary>
        /// So that data can be sent through to this page from "Browse Page" without interfereing with the "url" string (LoadedURL)
        /// </summary>
        public string SentUrl
        {
            get { return sentUrl; }
            set
            {
                sentUrl = value;
                // Setting this query property also triggers the location lookup and may ask the
                // guest about dine-in.
                SetBrowserSource(sentUrl);
            }
        }
        public bool FirstRun
        {
            get { return firstRun; }
            set { firstRun = value; }
        }
        public static string CurrentUrl { get; set; }

        public IRemoteDataStore<RemoteJson> RemoteDataStore => DependencyService.Get<IRemoteDataStore<RemoteJson>>();
        public string LoadedURL
        {
            get { return loadedURL; }
            set
            {
                // A null value is ignored, so the page keeps whatever URL it had before.
                if (value != null)
                {
                    //Set the url to the page, after the address's own query if it has one
                    loadedURL = "https://" + value + (value.Contains("?") ? "&" : "?") + "dine_in&fromApp";
                    //If the webview exists, set the url
                    if (orderWebView != null)
                    {
                        orderWebView.Source = LoadedURL;
                    }
                }
            }
        }
        private string loadedURL;
        string _urlNoParams;

        bool isAsking = false;
        /// <summary>
        /// The main ordering page
        /// </summary>
        public OrderPage()
        {
            //Default the sentURL to nothing
            sentUrl = string.Empty;
            _urlNoParams = string.Empty;

            InitializeComponent();
            //No nav bar, and set context
            Shell.SetNavBarIsVisible(this, false);
            BindingContext = _viewModel = new OrderViewModel();
            //On webview change
            MessagingCenter.Unsubscribe<string>(this, "ChangeOrderUrl");
            // Unsubscribing first keeps this page from holding two handlers for the same message
            // when it is constructed again; the source change runs on the main thread because it
            // touches the WebView.
            MessagingCenter.Subscribe<string>(this, "ChangeOrderUrl", (newWebViewUrl) =>
            {
                //On main thread... let the webview go back
                Device.BeginInvokeOnMainThread(() =>
                {
                    //Go back
                    SentUrl = newWebViewUrl;
                });
            });
            //Get our locations
            locations = RemoteDataStore.GetAsync(forceRefresh:true).Result;
            // This starts a second fetch and the checkout timer while the constructor keeps going;
            // the method is async void, so any exception it throws is not caught here.
            OrderConfirmPopup();
            if (Settings.OrderUrl != "")
            {
                //This should have a /full path + /fromApp!!!
                SetBrowserSource(Settings.OrderUrl);
            }

            if (Device.RuntimePlatform == "iOS")
            {
                //Position our close button
                AbsoluteLayout.SetLayoutBounds(closeButton, new Rect(0.95, 0.02, 30, 30));
            }
            else if (Device.RuntimePlatform == "Android")
            {
                //Position our close button
                AbsoluteLayout.SetLayoutBounds(closeButton, new Rect(0.95, 0.03, 30, 30));
            }
        }

        /// <summary>
        /// Show the popup for multiple/multi site
        /// </summary>
        async void OrderConfirmPopup()
        {
            //Does the timer run
            bool isRunning = false;

            //Get our locations, async
            locations = await RemoteDataStore.GetAsync(forceRefresh:true);

            // The store popup applies only to multi-store setups; with one store no timer is
            // started.
            if (locations.Count() > 1)//We have more than one store here
            {
                //Start our timer
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    try
                    {
                        //Cancel if not this page
                        if (Shell.Current.CurrentPage.ToString() != "ElneTro.Views.OrderPage")
                        {
                            throw new Exception("cancel timer");
                        }
                        //Invoke
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            //If we aren't running
                            if (!isRunning)
                            {
                                // The timer fires every second but JavaScript evaluation is
                                // awaited, so this flag skips ticks while a previous one is still
                                // running.
                                isRunning = true;
                                //Get our current url
                                CurrentUrl = await orderWebView.EvaluateJavaScriptAsync("window.location.href");
                                //If the url contains the checkout page
                                if (!hasShown && CurrentUrl.Contains("checkout"))
                                {
                                    //Get our restUID, which may be the last parameter or missing
                                    string restUId = Regex.Match(CurrentUrl, @"(restaurant_uid=(.*?)(&|$))").Value.Replace("restaurant_uid=", "");
                                    restUId = restUId.Replace("&", "");
                                    //Determine where to get the object for name, address, etc...
                                    foreach (RemoteJson location in locations)
                                    {
                                        // The popup is shown only for stores that cannot take
                                        // orders directly, and hasShown keeps it to once per
                                        // appearance.
                                        if (restUId == location.RUID && !location.CanOrder)
                                        {
                                            string popupMsg = location.LocationName + " at " + location.Address + ", " + location.City +
                                            ", " + location.State + " will be used for this order.\n\nYou can change locations using the \"Find\" page.";
                                            UserDialogs.Instance.Alert(popupMsg, location.LocationName, "OK");
                                            hasShown = true;
                                        }
                                    }
                                }
                                //Done
                                isRunning = false;
                            }
                        });
                        return true;
                    }
                    catch (Exception)
                    {
                        //Stop our timer
                        return false;
                    }
                });
            }
        }
        /// <summary>
        /// Called when page appears, fixes cache
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Reset our popup flag
            hasShown = false;
            //Reset injection flag
            hasInjected = false;

            //I created this function to ensure that the "orderWebView.Source" doesn't cache the previous one
            OrderConfirmPopup();

            //Only run if this is empty
            if (!string.IsNullOrEmpty(LoadedURL))
            {
                orderWebView.Source = LoadedURL;
            }
            else if (((orderWebView.Source as UrlWebViewSource).Url).Contains("ordering") || (orderWebView.Source as UrlWebViewSource).Url == "")
            {

                if (sentUrl != "")
                {
                    //This should have a /full path + /fromApp!!!
                    SetBrowserSource(sentUrl);
                }
                else if (Settings.OrderUrl != "")
                {
                    //This should have a /full path + /fromApp!!!
                    SetBrowserSource(Settings.OrderUrl);
                }
                else
                {
                    SetBrowserSource(Settings.OrgUrl);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Back moves through web history first; at the root, the guest is asked before the
            // app is closed. Returning true in both cases stops Shell from popping the page.
            if (orderWebView.CanGoBack)
            {
                orderWebView.GoBack();
                return true;
            }
            else
            {
                //Invoke
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Alert
                    if (await DisplayAlert("Alert!", "Do you really want to exit?", "Yes", "No"))
                    {
                        DependencyService.Get<IDeviceSpecificService>()?.CloseApp();
                    }
                });
                return true;
            }
        }

        /// <summary>
        /// The close button falls back through the same sources as OnAppearing: sent URL, saved
        /// order URL, then the organisation URL.
        /// </summary>
        void ImageButton_Clicked(object sender, EventArgs e)
        {
            //Only if it exists...
            if (sentUrl != "")
            {
                //This should have a /full path + /fromApp!!!
                SetBrowserSource(sentUrl);
            }
            else if (Settings.OrderUrl != "")
            {
                //This should have a /full path + /fromApp!!!
                SetBrowserSource(Settings.OrderUrl);
            }
            else
            {
                SetBrowserSource(Settings.OrgUrl);
            }
            //Set our source back to this page's "sent" url
        }

        /// <summary>
        /// Sets the webview source on a background thread
        /// </summary>
        /// <param name="url"></param>
        async void SetBrowserSource(string url)
        {
            // Only one source change runs at a time; a call that arrives while another is still
            // awaiting locations or GPS is dropped, not queued, so that URL is never loaded.
            if (!isAsking)
            {
                if (url != null)
                {
                    isAsking = true;
                    try
                    {
                        //Get our locations, async
                        locations = await RemoteDataStore.GetAsync(forceRefresh:true);

                        if (locations == null)
                        {
                            throw new Exception("locations is null");
                        }

                        //Find out if this RUID is dine in/has been assigned dine in
                        foreach (RemoteJson loc in locations)
                        {
                            if (loc.OrderUrl == url && loc.CanDineIn)
                            {
                                //Call the function to get our current location in the app shell
                                AppShell shell = (AppShell)Shell.Current;
                                if (!await shell.GetLocation())
                                {
                                    throw new Exception("updateLod is false");
                                }
                                if (string.IsNullOrEmpty(Settings.Location))
                                {
                                    throw new Exception("settings.location is empty");
                                }

                                // Settings.Location is expected as "Latitude: x,Longitude: y".
                                // Split always returns at least one element, so the length check
                                // never fires; a value without a comma throws IndexOutOfRange on
                                // currLoc[1], which the catch turns into the dine-in question.
                                string[] currLoc = Settings.Location.Split(',');
                                if (currLoc.Length == 0)
                                {
                                    throw new Exception("loccominbed is 0");
                                }

                                //Get the locations
                                Xamarin.Essentials.Location myLocation = new Xamarin.Essentials.Location(Convert.ToDouble(currLoc[0].Replace("Latitude: ", ""), CultureInfo.InvariantCulture), Convert.ToDouble(currLoc[1].Replace("Longitude: ", ""), CultureInfo.InvariantCulture));

                                string combinedLongLat = loc.Location;
                                if (string.IsNullOrEmpty(combinedLongLat))
                                {
                                    throw new Exception("combinedLongLat is null");
                                }
                                // loc.Location is read as "lat,long" with no labels, latitude
                                // first, unlike the labelled format of Settings.Location.
                                string[] storeCoords = combinedLongLat.Split(',');
                                if (storeCoords.Length == 0)
                                {
                                    throw new Exception("mgps is 0");
                                }
                                Xamarin.Essentials.Location storeLocation = new Xamarin.Essentials.Location(Convert.ToDouble(storeCoords[0], CultureInfo.InvariantCulture), Convert.ToDouble(storeCoords[1], CultureInfo.InvariantCulture));

                                double distance = Xamarin.Essentials.Location.CalculateDistance(myLocation, storeLocation, DistanceUnits.Miles);

                                // Dine-in is chosen only when the device is within 1 mile of the
                                // store, inclusive; 1.0 miles still gets "?dine_in&fromApp", 1.01
                                // gets "?fromApp".
                                if (distance <= 1)
                                {
                                    orderWebView.Source = url + "?dine_in&fromApp";
                                    isAsking = false;
                                    return;
                                }
                                else
                                {
                                    orderWebView.Source = url + "?fromApp";
                                    isAsking = false;
                                    return;
                                }
                            }
                            else if (loc.OrderUrl == url)
                            {
                                orderWebView.Source = url + "?fromApp";
                                isAsking = false;
                                return;
                            }
                        }
                        // Reached when no location's OrderUrl equals the url exactly (a url that
                        // already carries a query string never matches); the catch then asks the
                        // guest to choose dine-in or regular.
                        throw new Exception("why are we here?");
                    }
                    catch (Exception e)
                    {
                        //Ask if they really wish to make a dine-in order
                        if (await DisplayAlert("Question?", "Would you like to place a dine-in order?", "Yes", "No"))
                        {
                            orderWebView.Source = url + "?dine_in&fromApp";
                        }
                        else
                        {
                            orderWebView.Source = url + "?fromApp";
                        }
                    }
                    finally
                    {
                        isAsking = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns html string content from a url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static async Task<string> HttpGet(string url)
        {
            string result = string.Empty;
            try
            {
                HttpClient httpClient = new HttpClient();
                Uri uri = new Uri(url);
                var response = await httpClient.GetAsync(uri);
                // A failed status or any exception gives an empty string, so callers cannot tell a
                // failure from an empty page.
                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {

            }
            return result;
        }

        private void orderWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            _viewModel.IsBusy = false;

            //Show close button if reservation page
            if ((orderWebView.Source as UrlWebViewSource).Url.Contains("reservation=true"))
            {
                closeButton.IsVisible = true;
            }
            else
            {
                closeButton.IsVisible = false;
            }

            //Make sure our order page isn't in prev/cache state
            hasInjected = false;
            InjectCartCss();
        }
        private void orderWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            _viewModel.IsBusy = true;
        }

        private void InjectCartCss()
        {
            //Timer + isRunning flag
            bool isRunning = false;

            //We inject this while waiting for our buttons to show
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                try
                {
                    //Cancel if not this page
                    if (Shell.Current.CurrentPage.ToString() != "ElneTro.Views.OrderPage")
                    {
                        throw new Exception("cancel timer");
                    }
                    //Invoke
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        //If we aren't running
                        if (!isRunning)
                        {
                            isRunning = true;

                            // CSS is injected once per navigation, and only on cart or checkout
                            // pages, by polling until the URL matches.
                            if (!hasInjected)
                            {
                                //Grab the URL
                                CurrentUrl = await orderWebView.EvaluateJavaScriptAsync("window.location.href");

                                //If we are on the cart or checkout page
                                if (CurrentUrl.Contains("cart") || CurrentUrl.Contains("checkout"))
                                {
                                    //Inject CSS to modify our webview for small screens
                                    //Css to inject
                                    string css = ".checkout-add-coupon-container span { text-transform: uppercase !important; margin: auto !important; color: #FFFFFF !important; font-size: 16px; cursor: pointer; border: 1px solid #fff !important; max-width: 350px; text-align: center; display: block; font-weight: bold; height: 40px; border-radius: 4px; background: #f08b18 !important; color: #FFF; padding: 12px 12px; text-decoration: none !important; }";
                                    //Our js
                                    string js = @"var sc = document.createElement('style'); document.head.appendChild(sc); sc.textContent = '" + css + "';";
                                    //Invoke
                                    await orderWebView.EvaluateJavaScriptAsync(js);
                                    //Don't inject twice
                                    hasInjected = true;
                                }
                            }

                            //Done
                            isRunning = false;
                        }
                    });
                    return true;
                }
                catch (Exception)
                {
                    //Stop our timer
                    return false;
                }
            });

        }
    }
}
