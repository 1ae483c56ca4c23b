using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElneTro.Platform;
using ElneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The Order tab (OrderPage), its order site, checkout notice, styles, close button,
    /// back and the restaurant:// link; and the dine-in choice by distance.
    /// </summary>
    public class OrderTests
    {
        const string Order = "https://order.restaurant.example/";

        static WebStandIn OpenOrder(AppRun run)
        {
            run.Settle();
            Phone.GoTo("//OrderPage");
            var page = run.Shows<OrderPage>();
            var web = Phone.OnMain(() => Phone.Web(page.FindByName<WebView>("orderWebView")));
            // The favourite 96DUR-ATL's site is duro-midtown, and on the first visit the expected
            // address carries "dine_in" before "fromApp".
            Assert.True(run.WaitFor(() => web.Url == Order + "duro-midtown?dine_in&fromApp"), "order page: " + web.Url);
            return web;
        }

        [Fact]
        public void OrderTabOpensTheFavouritesSiteAndDineInFollowsDistance()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta, culture: "de-DE"))
            {
                var web = OpenOrder(run);
                // After OpenOrder the app has been launched once in this run.
                Assert.Equal(1, Settings.LaunchNumTimes);
                // Change sends a new order address and waits until the page shows the expected
                // one. Its responder answers only prompts that start with "Question?", giving them
                // answer, and leaves every other prompt unanswered.
                void Change(string url, string expected, string answer = null)
                {
                    run.Answer = (text, buttons) => text.StartsWith("Question?") ? answer : null;
                    Phone.RunOnMain(() => MessagingCenter.Send(url, "ChangeOrderUrl"));
                    Assert.True(run.WaitFor(() => web.Url == expected), expected + " but " + web.Url);
                }

                // For these two sites no answer is given, and both are expected without "dine_in".
                Change(Order + "duro-heights", Order + "duro-heights?fromApp");
                Change(Order + "duro-bozeman", Order + "duro-bozeman?fromApp");
                // For the next two sites the prompt's answer decides: "Yes" adds "dine_in" and
                // "No" leaves it out.
                Change(Order + "yes-site", Order + "yes-site?dine_in&fromApp", "Yes");
                Change(Order + "no-site", Order + "no-site?fromApp", "No");
            }
        }

        [Fact]
        public void CheckoutAtALocationThatCannotTakeOrdersShowsTheNotice()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var web = OpenOrder(run);
                // The notice names the location for restaurant_uid R-1003 and is read from the
                // run's output.
                const string Notice = "[Alert] Duro Grill Main Street: Duro Grill Main Street at 15 Placeholder Road, Bozeman, MT will be used for this order.";
                Phone.RunOnMain(() => web.Browse(Order + "checkout?restaurant_uid=R-1003&step=1"));
                Assert.True(run.WaitFor(() => run.Output.Contains(Notice)));

                // Shown again on the next visit, with the restaurant id last in the address.
                Phone.GoTo("//HomePage");
                run.Shows<HomePage>();
                Phone.GoTo("//OrderPage");
                run.Shows<OrderPage>();
                // Putting restaurant_uid last checks that the id is found in either position of
                // the query.
                Phone.RunOnMain(() => web.Browse(Order + "checkout?step=1&restaurant_uid=R-1003"));
                // Split gives one more part than there are matches, so 3 parts means the notice
                // appeared twice, once for each checkout.
                Assert.True(run.WaitFor(() => run.Output.Split(Notice).Length == 3), "no notice for the second checkout");
            }
        }

        [Fact]
        public void CartPageGetsTheStyleInjectedOnlyThere()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var web = OpenOrder(run);
                var injected = new List<string>();
                // The handler is attached after the order site has loaded, so it records only
                // scripts from later pages.
                Phone.RunOnMain(() => ((IWebViewController)web.View).EvaluateJavaScriptRequested += script =>
                {
                    // Scripts that read window.location.href are address queries; any other script
                    // counts as an injection and records the page it ran on.
                    if (!script.Contains("window.location.href"))
                    {
                        injected.Add(web.Url);
                    }

                    // The address query is answered with the current Url in double quotes, as a
                    // JavaScript string result, and every other script gets "null".
                    return Task.FromResult(script.Contains("window.location.href") ? "\"" + web.Url + "\"" : "null");
                });
                Phone.RunOnMain(() => web.Browse(Order + "duro-midtown/cart"));
                Assert.True(run.WaitFor(() => injected.Any()));
                // At least one injection must have been seen, and every one of them must have run
                // on the cart page.
                Assert.All(injected, url => Assert.EndsWith("/cart", url));
            }
        }

        [Fact]
        public void ReservationPageShowsTheCloseButtonWhichReturnsToTheOrderSite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var web = OpenOrder(run);
                var page = run.Shows<OrderPage>();
                var close = AppRun.Find<ImageButton>(page, "closeButton");
                Phone.RunOnMain(() => web.Browse(Order + "duro-midtown/book?reservation=true"));
                // Browsing a page with reservation=true must make the close button visible.
                Assert.True(run.WaitFor(() => close.IsVisible));
                // The click handler is called by name, and it must bring the site back to the
                // start address and hide the button again.
                Phone.RunOnMain(() => AppRun.Invoke(page, "ImageButton_Clicked"));
                Assert.True(run.WaitFor(() => web.Url == Order + "duro-midtown?dine_in&fromApp" && !close.IsVisible));
            }
        }

        [Fact]
        public void BackGoesThroughTheSiteThenAsksToExit()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var web = OpenOrder(run);
                Phone.RunOnMain(() => web.Browse(Order + "duro-midtown/item/7"));
                Phone.Back();
                // Back on an inner page of the site goes to the start address instead of
                // prompting.
                Assert.True(run.WaitFor(() => web.Url == Order + "duro-midtown?dine_in&fromApp"));
                run.Answer = (text, buttons) => "No";
                Phone.Back();
                // Back on the start address asks to exit, and "No" keeps OrderPage shown.
                Assert.True(run.WaitFor(() => Phone.Shown.Any(s => s.Text == "Alert!: Do you really want to exit?" && s.Answer == "No")));
                run.Shows<OrderPage>();
            }
        }

        [Fact]
        public void RestaurantLinkOpensTheOrderTabAtThatSite()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                Phone.OpenLink("restaurant://order.restaurant.example/duro-heights");
                var page = run.Shows<OrderPage>();
                var web = Phone.OnMain(() => Phone.Web(page.FindByName<WebView>("orderWebView")));
                Assert.True(run.WaitFor(() => web.Url == Order + "duro-heights?dine_in&fromApp"), web.Url);
            }
        }
    }
}
