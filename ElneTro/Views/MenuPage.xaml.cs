/*
 * Shows a web menu in a WebView on a page without a Shell nav bar. It loads the stored
 * Settings.MenuUrl at start, a URL passed as a Shell query property, or one sent through the
 * "ChangeMenuUrl" message; each passes through SetBrowserSource. The back button walks the WebView
 * history first, then asks before closing the app. Page navigation events drive the view model's
 * busy flag.
 */
using ElneTro.Services;
using ElneTro.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [QueryProperty(nameof(SentUrl), nameof(SentUrl))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        private MenuViewModel _viewModel;

        private string sentUrl;
        public string SentUrl
        {
            get { return sentUrl; }
            set
            {
                sentUrl = value;
                // Assigning the property reloads the WebView at once, so Shell query navigation
                // and the message handler both refresh the page.
                SetBrowserSource(sentUrl);
            }
        }

        public MenuPage()
        {
            sentUrl = string.Empty;
            InitializeComponent();
            Shell.SetNavBarIsVisible(this, false);
            BindingContext = _viewModel = new MenuViewModel();

            // Dropping any earlier subscription by this page first keeps the handler from running
            // twice for one message.
            MessagingCenter.Unsubscribe<string>(this, "ChangeMenuUrl");
            MessagingCenter.Subscribe<string>(this, "ChangeMenuUrl", (newWebViewUrl) =>
            {
                // The message may come from another thread, and the WebView must be changed on the
                // UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SentUrl = newWebViewUrl;
                });
            });

            if (Settings.MenuUrl != "")
            {
                SetBrowserSource(Settings.MenuUrl);
            }
        }

        private void SetBrowserSource(string url)
        {
            menuWebView.Source = (url + "?fromApp");
        }

        protected override bool OnBackButtonPressed()
        {
            if (menuWebView.CanGoBack)
            {
                menuWebView.GoBack();
                return true;
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var answer = await DisplayAlert("Alert!", "Do you really want to exit?", "Yes", "No");
                    if (answer)
                    {
                        DependencyService.Get<IDeviceSpecificService>()?.CloseApp();
                    }
                });

                // Returning true in both branches stops the default back action; only a "Yes"
                // answer closes the app.
                return true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // In a later turn and only while this page is on top with no modal page shown: a page
            // pushed over it is on top once the push is done, after back this page is gone, and
            // with a modal notice shown the pop would close that notice.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Navigation.NavigationStack.LastOrDefault() == this && Navigation.ModalStack.Count == 0)
                    Navigation.PopAsync();
            });
        }

        private void menuWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Set here and cleared in menuWebView_Navigated, so the busy state spans each page
            // load.
            _viewModel.IsBusy = true;
        }

        private void menuWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            _viewModel.IsBusy = false;
        }
    }
}
