/*
 * Home screen that binds to a HomeViewModel and rotates an image carousel every seven seconds
 * while it is the current Shell page. It also swaps in a new remote image when an "ImageUrls"
 * message arrives. OnAppearing and LoadUri both start the carousel timer, and the shared
 * isScrolling flag stops those calls from running more than one timer at once. Construction may
 * prompt for a store review, and the back button asks before closing the app.
 */
using ElneTro.Services;
using ElneTro.ViewModels;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        private HomeViewModel _viewModel;
        /// <summary>
        /// True from the moment a carousel timer starts until that timer stops once the page is no
        /// longer current.
        /// </summary>
        private bool isScrolling;
        public HomePage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new HomeViewModel();
            Shell.SetNavBarIsVisible(this, false);
            MessagingCenter.Unsubscribe<string>(this, "ImageUrls");
            MessagingCenter.Subscribe<string>(this, "ImageUrls", (newImageUrl) =>  {
                // Messages may arrive off the UI thread, so the view model update and the timer
                // start are moved to the main thread.
                Device.BeginInvokeOnMainThread(() => {
                    LoadUri(newImageUrl);
                });
            });
            AskReview();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StartScroll();
        }

        private async void AskReview()
        {
            try
            {
                if (!Plugin.StoreReview.CrossStoreReview.IsSupported) return;
                var pastNextReview = DateTime.Compare(DateTime.Now, Settings.NextReviewDate);
                var pastFirstRunWait = DateTime.Compare(DateTime.Now, Settings.FirstRunDate.AddDays(5));
                // Prompts only after more than five launches, once NextReviewDate and the five-day
                // wait from first run have both passed, with fewer than three earlier prompts, and
                // when the first remote item has an AppAppleID. Any exception here, including one
                // from that remote lookup, ends the method with no prompt.
                if((Settings.LaunchNumTimes > 5) && pastNextReview > 0 && pastFirstRunWait > 0 && Settings.ReviewAsked < 3 && !string.IsNullOrEmpty(_viewModel.RemoteDataStore.GetAsync(true).Result.FirstOrDefault().AppAppleID))
                {
                    bool response = await DisplayAlert("Rate this app", "If you enjoy using this app, would you mind taking a momemt to rate it? It won't take more than a minute. Thank you for your support!", "Rate Now", "No, Thanks");

                    if (response)
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                        }
                        else if (Device.RuntimePlatform == Device.iOS)
                        {
                            Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                        }
                        // Accepting pushes the next check back 180 days and counts the prompt.
                        Settings.NextReviewDate = DateTime.Now.AddDays(180);
                        Settings.ReviewAsked = Settings.ReviewAsked + 1;
                    }
                    else
                    {
                        Random rnd = new Random();
                        // Declining picks a delay of 30 to 179 days, because the upper bound of
                        // Next is exclusive.
                        Settings.NextReviewDate = DateTime.Now.AddDays(rnd.Next(30, 180));
                        Settings.ReviewAsked = Settings.ReviewAsked + 1;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void LoadUri(string uri)
        {
            _viewModel.RemoteImageUrl = uri;
            StartScroll();
        }

        private void StartScroll()
        {
            try
            {
                // A single image needs no rotation, and a running timer must not be started twice.
                if (_viewModel.ScrollImageUrl.Count > 1 && isScrolling == false)
                {
                    isScrolling = true;
                    Device.StartTimer(TimeSpan.FromSeconds(7), () =>
                    {
                        // Sleeping here would hold the main thread that shows the page: the next tick
                        // tries again.
                        if (Shell.Current.CurrentPage == null)
                        {
                            return true;
                        }
                        // Once another page is current, the timer stops and clears the flag so
                        // that OnAppearing can start a new one.
                        if (Shell.Current.CurrentPage.ToString() != "ElneTro.Views.HomePage")
                        {
                            isScrolling = false;
                            return false;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Wraps back to the first image: with three images, position 2 becomes
                            // (2 + 1) % 3 = 0.
                            ImageCaro.Position = (ImageCaro.Position + 1) % _viewModel.ScrollImageUrl.Count;
                        });
                        return true;
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var action = await DisplayAlert("Alert!", "Do you really want to exit?", "Yes", "No");

                if (action)
                {
                    DependencyService.Get<IDeviceSpecificService>()?.CloseApp();
                }
            });
            // Returning true consumes the back press. The app closes only if the user confirms and
            // a platform service is registered.
            return true;
        }
        private void JalrozaLogo_Tapped(object sender, EventArgs e)
        {
            _ = Browser.OpenAsync("https://obnovel.com");
        }
    }
}
