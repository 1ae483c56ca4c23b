/*
 * Sets the page instructions for the deals list. On appearing, it shows a two-second hint toast
 * with a Hide action when more than one deal exists, unless Hide was tapped within the last 30
 * days.
 */
using ElneTro.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using Acr.UserDialogs;

namespace ElneTro.ViewModels
{
    public class DealsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts at DateTime.MinValue, so the hint shows until Hide is first tapped; the value
        /// lasts only as long as this instance.
        /// </summary>
        private DateTime hideTime;

        public DealsViewModel()
        {
            Title = "Select a deal for more information"; //Instructions for users
        }

        void HideHint()
        {
            hideTime = DateTime.Now; //If the user cancels, hide for 30 days.
        }

        public async void OnAppearing()
        {
            IsBusy = true;

            ToastConfig toast = new ToastConfig("Click the deals for more information!")
            {
                BackgroundColor = System.Drawing.Color.WhiteSmoke,
                Duration = TimeSpan.FromSeconds(2.0),
                Position = ToastPosition.Bottom,
                MessageTextColor = System.Drawing.Color.Black,
                Action = new ToastAction
                {
                    Text = "Hide",
                    TextColor = System.Drawing.Color.Red,
                    Action = HideHint,
                }
            };

            if (IsMultipleDeals)
            {
                if ((DateTime.Now - hideTime).TotalDays > 30)
                {
                    UserDialogs.Instance.Toast(toast);
                }
            }
        }
    }
}
