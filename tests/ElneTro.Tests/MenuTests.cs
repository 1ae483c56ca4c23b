using System.Linq;
using ElneTro.Platform;
using ElneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The menu page (MenuPage), its menu site, ChangeMenuUrl, SentUrl and back.
    /// </summary>
    public class MenuTests
    {
        const string Menu = "https://menu.restaurant.example/";

        static WebStandIn OpenMenu(AppRun run)
        {
            run.Settle();
            Phone.GoTo("//AccountPage");
            var account = run.Shows<AccountPage>();
            // The tile's click handler is invoked by its name on the Account page.
            Phone.RunOnMain(() => AppRun.Invoke(account, "MenuClicked"));
            var page = run.Shows<MenuPage>();
            var web = Phone.OnMain(() => Phone.Web(page.FindByName<WebView>("menuWebView")));
            // The starting page is the favourite's menu, duro-midtown, with "?fromApp" appended,
            // and the current Url goes into the failure message.
            Assert.True(run.WaitFor(() => web.Url == Menu + "duro-midtown?fromApp"), "menu page: " + web.Url);
            return web;
        }

        [Fact]
        public void MenuTileShowsTheFavouritesMenuAndFollowsChangeMenuUrlAndSentUrl()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var web = OpenMenu(run);
                // The message carries the new address under the name "ChangeMenuUrl", and the page
                // must append "?fromApp" to it.
                Phone.RunOnMain(() => MessagingCenter.Send(Menu + "duro-heights", "ChangeMenuUrl"));
                Assert.True(run.WaitFor(() => web.Url == Menu + "duro-heights?fromApp"), web.Url);
                Phone.GoTo("//HomePage");
                run.Shows<HomePage>();
                // A fresh route to MenuPage with SentUrl must load that address, so the page's
                // WebView is looked up again instead of reusing web.
                Phone.GoTo("//AccountPage/MenuPage?SentUrl=" + Menu + "duro-soco");
                var sent = run.Shows<MenuPage>();
                Assert.True(run.WaitFor(() => Phone.Web(sent.FindByName<WebView>("menuWebView")).Url == Menu + "duro-soco?fromApp"));
            }
        }

        [Fact]
        public void BackGoesThroughTheMenuThenAsksToExit()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var web = OpenMenu(run);
                Phone.RunOnMain(() => web.Browse(Menu + "duro-midtown/desserts"));
                Phone.Back();
                // One Back inside the site returns to the menu start page instead of leaving.
                Assert.True(run.WaitFor(() => web.Url == Menu + "duro-midtown?fromApp"));
                // At the start page Back asks to exit, and the responder answers "No", so MenuPage
                // must still be shown.
                run.Answer = (text, buttons) => "No";
                Phone.Back();
                Assert.True(run.WaitFor(() => Phone.Shown.Any(s => s.Text == "Alert!: Do you really want to exit?" && s.Answer == "No")));
                run.Shows<MenuPage>();
                run.Answer = (text, buttons) => "Yes";
                Phone.Back();
                // A "Yes" answer ends the app, which shows as Phone.App becoming null.
                Assert.True(run.WaitFor(() => Phone.App == null), "the app did not end");
            }
        }
    }
}
