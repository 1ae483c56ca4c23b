/*
 * Drives the Deals tab and a deal's detail page through AppRun and checks which deals appear for
 * the stored favourite, the show-all switch, the tap hint, the coupon codes and the clipboard
 * copy. Each test opens a fresh AppRun, usually lets the open helpers settle the first load, then
 * navigates with Phone.GoTo and reads view-model state on the main thread through Phone.OnMain.
 * Settings.PreferredLocation is shared static state, and the tests change it between reloads to
 * steer the filter.
 */
using System.Linq;
using Acr.UserDialogs;
using ElneTro.Platform;
using ElneTro.ViewModels;
using ElneTro.Views;
using Xamarin.Essentials;
using Xunit;

namespace ElneTro.Tests
{
    /// <summary>
    /// The Deals tab (DealsPage) and a deal's detail (DealsDetailPage).
    /// </summary>
    public class DealsTests
    {
        [Fact]
        public void DealsShowTheFavouritesOrAllWithAHintAndOpenADeal()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                // OpenDeals settles first, so the favourite chosen by the first load decides which
                // two codes are expected here.
                var vm = OpenDeals(run);
                Assert.Equal(new[] { "LUNCH10", "FAMILY20" }, Codes(vm));
                // The hint toast is printed to the run's output. Counting its lines here lets the
                // end of the test check that coming back to the tab adds none.
                Assert.True(run.WaitFor(() => run.Output.Contains("[Toast] Click the deals for more information!")));
                var hints = run.Output.Split('\n').Count(l => l.StartsWith("[Toast] Click the deals"));
                // Tapping the toast's action is what must keep the hint from showing again, as the
                // last assert checks.
                UserDialogs.Instance.TapToastAction();

                // Show all swaps the favourite's deals for every deal (three in this data) and
                // sets LoadAll.
                AppRun.Run(vm.ShowAllTapped);
                Assert.True(run.WaitFor(() => !vm.IsBusy && vm.DealInfo.Count == 3));
                Assert.True(vm.LoadAll);

                // The item is read on the main thread, where DealInfo is changed.
                AppRun.Run(vm.DealItemTapped, Phone.OnMain(() => vm.DealInfo[2]));
                var detail = run.Shows<DealsDetailPage>();
                Assert.True(run.WaitFor(() => ((DealsDetailViewModel)detail.BindingContext).Name == "Texas Five"));
                // Returning to the tab after the hint's action was tapped must leave the hint
                // count unchanged.
                Phone.GoTo("//DealsPage").Wait();
                Phone.WaitIdle();
                Assert.Equal(hints, run.Output.Split('\n').Count(l => l.StartsWith("[Toast] Click the deals")));
            }
        }

        [Fact]
        public void DealsWithoutAFavouriteShowTheEmptyViewThatLeadsToFind()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                run.Settle();
                // The favourite is cleared after Settle so the first load cannot pick one again;
                // that is why OpenDeals is told not to settle.
                Settings.PreferredLocation = "";
                var vm = OpenDeals(run, false);
                Assert.Empty(Codes(vm));
                // The empty view's tap goes to the Find tab, recorded by its route in
                // Phone.Navigations.
                AppRun.Run(vm.EmptyDealItemTapped);
                Assert.True(run.WaitFor(() => Phone.Navigations.Contains("//AboutPage")));
            }
        }

        [Fact]
        public void DealsFilterByValidLocationsAndByRestIdOnlyWithoutThem()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = OpenDeals(run);
                // Each favourite is set before a reload, and the reload re-reads it. 96DUR-HOU
                // gives LUNCH10 and TEXAS5, while 96DUR-BZN gives only FAMILY20.
                Settings.PreferredLocation = "96DUR-HOU";
                AppRun.Run(vm.DealLoadCommand, false);
                Assert.True(run.WaitFor(() => !vm.IsBusy));
                Assert.Equal(new[] { "LUNCH10", "TEXAS5" }, Codes(vm));
                Settings.PreferredLocation = "96DUR-BZN";
                AppRun.Run(vm.DealLoadCommand, false);
                Assert.True(run.WaitFor(() => !vm.IsBusy));
                Assert.Equal(new[] { "FAMILY20" }, Codes(vm));
            }
        }

        [Fact]
        public void DealDetailShowsItsFieldsAndCodesAndCopiesATappedCode()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var vm = OpenDeal(run, "LUNCH10");
                // The fields are compared as tuples, so one assert reports every mismatched field
                // together.
                Assert.Equal(("Lunch Ten", "10% off any lunch entree.", "Weekdays from 11:00 AM to 2:00 PM."), (vm.Title, vm.Description, vm.Details));
                Assert.Equal(("Enter the coupon code at checkout in the app.", "One per order. Not valid with other offers."), (vm.HowToRedeem, vm.TermsAndConditions));
                var code = vm.CouponCodes.Single();
                Assert.Equal(("LUNCH10", "Duro Grill Midtown, Duro Grill Heights, Duro Grill South Congress"), (code.Code, code.Location));

                // Tapping a code puts it on the clipboard and prints a toast to the output.
                AppRun.Run(vm.PromoCodeTapped, "LUNCH10");
                Assert.Equal("LUNCH10", Clipboard.Text);
                Assert.Contains("[Toast] Promo code copied to clipboard", run.Output);
            }
        }

        [Fact]
        public void CouponRowsGetOneRowPerCodeAndTheirHeight()
        {
            using (var run = new AppRun(fix: AppRun.Atlanta))
            {
                var family = OpenDeal(run, "FAMILY20");
                Assert.Equal(new[] { "FAMILYATL: Duro Grill Midtown", "FAMILYBZN: Duro Grill Main Street" }, family.CouponCodes.Select(c => c.Code + ": " + c.Location));
                // ValidCombined joins each "code: location" pair with '\n', in CouponCodes order.
                Assert.Equal("FAMILYATL: Duro Grill Midtown\nFAMILYBZN: Duro Grill Main Street", family.ValidCombined);
                // With two coupon rows the height is 70; with LUNCH10's single row it is 60.
                Assert.Equal(70, family.rowHeight);
                // The second deal opens without settling again, because the first load of this run
                // has already ended.
                Assert.Equal(60, OpenDeal(run, "LUNCH10", false).rowHeight);
            }
        }

        /// <summary>
        /// Settles unless told not to, then goes to the Deals tab. It waits until the view model is
        /// idle and at least two GET /promos/ requests reached the server during this run, because
        /// IsBusy alone can be false before loading has begun.
        /// </summary>
        static DealsViewModel OpenDeals(AppRun run, bool settle = true)
        {
            if (settle)
            {
                run.Settle();
            }

            Phone.GoTo("//DealsPage").Wait();
            var vm = (DealsViewModel)run.Shows<DealsPage>().BindingContext;
            Assert.True(run.WaitFor(() => !vm.IsBusy && run.Requests.Count(r => r.StartsWith("GET /promos/")) >= 2));
            return vm;
        }

        static DealsDetailViewModel OpenDeal(AppRun run, string code, bool settle = true)
        {
            if (settle)
            {
                run.Settle();
            }

            Phone.GoTo("DealsDetailPage?ItemId=" + code).Wait();
            // The wait is on the view model's Id, because the page current right after GoTo
            // returns may still be the earlier one.
            Assert.True(run.WaitFor(() => (Phone.CurrentPage.BindingContext as DealsDetailViewModel)?.Id == code));
            return (DealsDetailViewModel)run.Shows<DealsDetailPage>().BindingContext;
        }

        static string[] Codes(DealsViewModel vm)
        {
            // DealInfo is read on the main thread, where the view model changes it.
            return Phone.OnMain(() => vm.DealInfo.Select(d => d.Code).ToArray());
        }
    }
}
