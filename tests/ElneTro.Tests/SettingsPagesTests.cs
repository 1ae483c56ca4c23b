/*
 * Tests open each settings page through OpenTile, which goes to AccountPage and calls the tile's
 * click handler by name, then check what the page shows or stores in Settings. The push switch
 * must follow the favourite's topic. The personal entries must survive a new page and be wiped by
 * Clear, together with web data and cookies. The Login command must lead to HomePage.
 */
using System.Linq;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The Privacy, Push Notifications and Personal Settings pages the Account tiles
    /// open, and the Login page.
    /// </summary>
    public class SettingsPagesTests
    {
        /// <summary>
        /// The handler must be a method on AccountPage, and T is the page that method is expected
        /// to show.
        /// </summary>
        static T OpenTile<T>(AppRun run, string handler) where T : Page
        {
            run.Settle();
            Phone.GoTo("//AccountPage");
            var account = run.Shows<AccountPage>();
            Phone.RunOnMain(() => AppRun.Invoke(account, handler));
            return run.Shows<T>();
        }

        [Fact]
        public void PrivacyTileShowsThePolicy()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var page = OpenTile<PrivacyPage>(run, "PrivacyClicked");
                // The policy label must hold the policy text, checked by one of its headings.
                Assert.Contains("DATA SECURITY PRECAUTIONS", AppRun.Find<Label>(page, "PrivacyPolicy").Text);
                Assert.Equal("Privacy Policy", Phone.OnMain(() => page.Title));
            }
        }

        [Fact]
        public void PushSwitchSubscribesToTheFavouritesTopic()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var page = OpenTile<PushNotificationsPage>(run, "PushNotificationsClicked");
                var toggle = AppRun.Find<SwitchCell>(page, "NotificationToggle");
                // With the favourite 96DUR-ATL set by the start, the switch begins enabled and on.
                Assert.True(Phone.OnMain(() => toggle.IsEnabled && toggle.On));
                // Turning the switch off must unsubscribe the topic and clear SubscribedToLocation
                // at once, since the checks follow without waiting.
                Phone.RunOnMain(() => toggle.On = false);
                Assert.DoesNotContain("96DUR-ATL", CrossFirebasePushNotification.Current.SubscribedTopics);
                Assert.False(Settings.SubscribedToLocation);
                // Turning the switch back on must restore both the topic and the setting.
                Phone.RunOnMain(() => toggle.On = true);
                Assert.Contains("96DUR-ATL", CrossFirebasePushNotification.Current.SubscribedTopics);
                Assert.True(Settings.SubscribedToLocation);
            }
        }

        [Fact]
        public void PushSwitchIsOffWithoutAFavourite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                // The favourite is cleared after the start's load, and a new page is built
                // afterwards so that it reads the cleared value.
                Settings.PreferredLocation = string.Empty;
                var page = Phone.OnMain(() => new PushNotificationsPage());
                // Without a favourite the switch is disabled.
                Assert.False(Phone.OnMain(() => AppRun.Find<SwitchCell>(page, "NotificationToggle").IsEnabled));
            }
        }

        [Fact]
        public void PersonalSettingsAreKeptAndClearEmptiesThemAndTheCookies()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var page = OpenTile<PersonalSettingsPage>(run, "PersonalClicked");
                Phone.RunOnMain(() =>
                {
                    page.FindByName<Entry>("NameEntry").Text = "Ann Lee";
                    page.FindByName<Entry>("EmailEntry").Text = "ann@example.com";
                    page.FindByName<Entry>("PhoneEntry").Text = "555-0100";
                    // Save is invoked in the same main-thread call as the text changes.
                    AppRun.Invoke(page, "Save_Clicked");
                });
                // A new page must show the saved values, so they come from Settings and not from
                // the first page.
                var again = Phone.OnMain(() => new PersonalSettingsPage());
                Assert.Equal(new[] { "Ann Lee", "ann@example.com", "555-0100" }, Phone.OnMain(() => new[] { "NameEntry", "EmailEntry", "PhoneEntry" }.Select(n => again.FindByName<Entry>(n).Text).ToArray()));
                Phone.RunOnMain(() => AppRun.Invoke(again, "Clear_Clicked"));
                // Clear also empties OrderUrl and PreferredLocation, five settings in all.
                Assert.Equal(new[] { "", "", "", "", "" }, new[] { Settings.Name, Settings.Email, Settings.Phone, Settings.OrderUrl, Settings.PreferredLocation });
                // The entries of the open page are emptied too.
                Assert.Equal(new[] { "", "", "" }, Phone.OnMain(() => new[] { "NameEntry", "EmailEntry", "PhoneEntry" }.Select(n => again.FindByName<Entry>(n).Text).ToArray()));
                // The output log must show that web storage and all cookies were cleared.
                Assert.Contains("[WebStorage] delete all data", run.Output);
                Assert.Contains("[CookieManager] remove all cookies", run.Output);
            }
        }

        [Fact]
        public void LoginTakesTheUserIntoTheApp()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                Phone.GoTo("//LoginPage");
                var page = run.Shows<LoginPage>();
                // The command is taken from the page's LoginViewModel, which is read on the main
                // thread.
                AppRun.Run(((LoginViewModel)Phone.OnMain(() => page.BindingContext)).LoginCommand);
                run.Shows<HomePage>();
            }
        }
    }
}
