/*
 * Shows the fields of a received push notification on a page and lets the user close it or open a
 * linked URL. The constructor reads the notification's data dictionary once, filling labels and
 * storing the URL in nSocialUrl, which Social_Tapped later opens. Close_Clicked either shuts the
 * app for one exact title or returns to the home route.
 */
using System;
using System.Collections.Generic;
using ElneTro.Services;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        /// <summary>
        /// Stays empty unless the payload has a "socialurl" key.
        /// </summary>
        string nSocialUrl = string.Empty;

        public NotificationPage(object PassedData)
        {
            BindingContext = this;

            InitializeComponent();

            // PassedData must be this event-args type, or the cast throws.
            var PassedFireBase = (FirebasePushNotificationDataEventArgs)PassedData;
            // Set before the loop, which never touches MainTitle.
            if (PassedFireBase.Data.Count == 2) { MainTitle.Text = "An important message"; }
            foreach (KeyValuePair<string, object> element in PassedFireBase.Data)
            {
                if (element.Key == "title") { nTitle.Text = element.Value.ToString(); }
                if (element.Key == "body") { nBody.Text = element.Value.ToString(); }
                if (element.Key == "socialurl")
                {
                    nSocialUrl = element.Value.ToString();
                    if (nSocialUrl.Contains("facebook")) { nIcon.Text = "\uF082"; }
                    else { nIcon.Text = string.Empty; }
                    // Runs only when "socialurl" is present; otherwise SocialStack keeps its XAML
                    // visibility.
                    if (string.IsNullOrEmpty(nSocialUrl)) { SocialStack.IsVisible = false; }
                    else { SocialStack.IsVisible = true; }
                }
                if (element.Key == "socialtext") { nSocialText.Text = element.Value.ToString(); }
                // "title" and "aps.alert.title" write the same label, so whichever is enumerated
                // last wins.
                if (element.Key == "aps.alert.title") { nTitle.Text = element.Value.ToString(); }
                if (element.Key == "aps.alert.body") { nBody.Text = element.Value.ToString(); }
            }
        }

        async void Close_Clicked(object sender, EventArgs e)
        {
            // This needs an exact text match, newlines included.
            if (nTitle.Text == "Oh no!\n\nAll locations of this restaurant are disabled.")
            {
                DependencyService.Get<IDeviceSpecificService>()?.CloseApp();
            }
            else
            {
                // The pop isn't awaited, so clearing and the home navigation run without waiting
                // for it.
                _ = Navigation.PopModalAsync();
                CrossFirebasePushNotification.Current.ClearAllNotifications();
                await Shell.Current.GoToAsync("//HomePage", true);
            }
        }

        async void Social_Tapped(object sender, EventArgs e)
        {
            // Exceptions are swallowed, so an empty or invalid URL just does nothing.
            try { await Browser.OpenAsync(nSocialUrl, BrowserLaunchMode.SystemPreferred); }
            catch (Exception) { }
        }
    }
}
