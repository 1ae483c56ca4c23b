/*
 * Code-behind for an account screen: the constructor hides the Shell navigation bar and shows the
 * assembly version, and each click handler pushes a separate page onto the navigation stack. A
 * hidden tap gesture counts rapid taps in NumberOfTaps and LastTap; the fifth tap in a chain shows
 * an alert with build details, subscribed push topics and the push token, then resets both fields.
 */
using ElneTro.Services;
using Plugin.FirebasePushNotification;
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// Taps in the current chain; reset to 0 after the alert, or to 1 when a slow tap starts a
        /// new chain.
        /// </summary>
        byte NumberOfTaps = 0;
        const int NumberOfTapsRequired = 5;
        /// <summary>
        /// Time of the previous tap, or null when no chain is running; each gap is measured from
        /// here, not from the first tap.
        /// </summary>
        DateTime? LastTap;
        const int ToleranceInMs = 5000;

        public AccountPage()
        {
            InitializeComponent();
            Shell.SetNavBarIsVisible(this, false);

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            lblVersion.Text = $"Version: {version}";
        }
        public async void PersonalClicked(object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new PersonalSettingsPage());
        }

        public async void PrivacyClicked(object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new PrivacyPage());
        }

        public async void PushNotificationsClicked(object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new PushNotificationsPage());
        }

        public async void MenuClicked(object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new MenuPage());
        }
        public async void JoinClicked(object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new TeamPage());
        }

        private void DevSecrets(object sender, EventArgs e)
        {
            // A null LastTap or a gap under 5000 ms continues the chain; for example, taps at 0,
            // 2, 4 and 6 s raise the count to 1, 2, 3 and 4, and a fifth tap at 8 s shows the
            // alert.
            if (LastTap == null || (DateTime.Now - LastTap.Value).TotalMilliseconds < ToleranceInMs)
            {
                if (NumberOfTaps == NumberOfTapsRequired - 1)
                {
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    // Build time is rebuilt as this base date plus Build days plus Revision
                    // minutes.
                    var versionTime = new DateTime(year: 2020, month: 10, day: 5, hour: 0, minute: 0, second: 0);
                    versionTime = versionTime.AddDays(version.Build); // build is day since
                    versionTime = versionTime.AddMinutes(version.Revision); // revision is minute since midnight
                    string[] topics = CrossFirebasePushNotification.Current.SubscribedTopics;
                    string topicList = $"sub count: {topics.Length} ";
                    for (int i = 0; i < topics.Length; ++i)
                    {
                        topicList = topicList + "Subscribed to: " + topics[i];
                    }
                    Acr.UserDialogs.UserDialogs.Instance.Alert(message: $"Jane Doe\njane.doe@example.com\nhttps://www.devsite.example\n\nVersion: {version}\nBuilt On :{versionTime}\n\n{topicList}\n\nFirebase Token:\n{CrossFirebasePushNotification.Current.Token}", title: $"Super secret information :)");
                    NumberOfTaps = 0;
                    LastTap = null;
                }
                else
                {
                    NumberOfTaps++;
                    LastTap = DateTime.Now;
                }
            }
            else
            {
                // A slow tap starts a new chain and counts as its first tap.
                NumberOfTaps = 1;
                LastTap = DateTime.Now;
            }
        }
    }
}
