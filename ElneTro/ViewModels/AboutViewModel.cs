/*
 * Backs the location list. Its commands take a tapped RemoteJson, send its menu or order address
 * through MessagingCenter, and then navigate to that page. CatchAll offers both choices in an
 * action sheet. OnAppearing shows a hint toast with a Hide action when there is more than one
 * location.
 */
using Acr.UserDialogs;
using ElneTro.Models;
using ElneTro.ViewModels;
using System;
using System.Timers;
using Xamarin.Forms;

namespace ElneTro.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Set when Hide is tapped. It starts at DateTime.MinValue, so the first appearance always
        /// passes the 30-day check. The value lives only on this instance.
        /// </summary>
        private DateTime hideTime;
        public Command<RemoteJson> MenuItemTapped { get; }

        public Command<RemoteJson> OrderItemTapped { get; }

        public Command<RemoteJson> CatchAll { get; }

        public AboutViewModel()
        {
            Title = "Select a location";
            MenuItemTapped = new Command<RemoteJson>(OnMenuItemSelected);
            OrderItemTapped = new Command<RemoteJson>(OnOrderItemSelected);
            CatchAll = new Command<RemoteJson>(LocalCatchAll);
        }
        public void OnAppearing()
        {
            IsBusy = true;

            var toast = new ToastConfig("Click the locations for more information!") { BackgroundColor = Color.WhiteSmoke, Duration = TimeSpan.FromSeconds(2), Position = ToastPosition.Top, MessageTextColor = Color.Black, Action = new ToastAction() { Text = "Hide", TextColor = Color.Red, Action = HideHint } };
            var elapsedTimeSpan = DateTime.Now - hideTime;

            // The toast shows only when there is more than one location and over 30 days have
            // passed since Hide was last tapped. For example, hiding it 31 days ago shows it
            // again, while 29 days ago does not.
            if (!IsSingleLocation && elapsedTimeSpan.TotalDays > 30)
            {
                UserDialogs.Instance.Toast(toast);
            }

        }

        private void HideHint()
        {
            hideTime = DateTime.Now;
        }

        /// <summary>
        /// A null item returns early, so a tap without a bound RemoteJson does nothing.
        /// </summary>
        async void OnMenuItemSelected(RemoteJson remoteJson)
        {
            if (remoteJson == null)
                return;

            //send url message to the menu page to load menu
            MessagingCenter.Send(remoteJson.MenuUrl, "ChangeMenuUrl");

            await Shell.Current.GoToAsync($"//AccountPage/MenuPage?SentUrl={remoteJson.MenuUrl}");
        }

        async void OnOrderItemSelected(RemoteJson remoteJson)
        {
            if (remoteJson == null)
                return;

            //send url message to the order page to load order screen
            MessagingCenter.Send(remoteJson.OrderUrl, "ChangeOrderUrl");

            await Shell.Current.GoToAsync($"//OrderPage?SentUrl={remoteJson.OrderUrl}");
        }

        /// <summary>
        /// Only exact matches of the two option labels act; Cancel or dismissing the sheet does
        /// nothing.
        /// </summary>
        public async void LocalCatchAll(RemoteJson Json)
        {
            var action = await Shell.Current.DisplayActionSheet("Would you like to..?", "Cancel", null, "View the menu", "Place an order");

            if (action == "View the menu")
            {
                OnMenuItemSelected(Json);
            }
            else if (action == "Place an order")
            {
                OnOrderItemSelected(Json);
            }
        }
    }
}
