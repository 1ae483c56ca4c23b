using System;
using System.Linq;
using ElneTro.ViewModels;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.Page;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushNotificationsPage : ContentPage
    {
        private PushNotificationsViewModel _viewModel;
        
        public PushNotificationsPage()
        {
            InitializeComponent();
            // Replaces the view model the XAML already set as BindingContext, so the page and
            // _viewModel share one instance.
            BindingContext = _viewModel = new PushNotificationsViewModel();
            
            // The switch starts on in XAML; it is only usable once a favourite location is chosen,
            // and its state then mirrors the stored subscription.
            if (Settings.PreferredLocation != "")
            {
                NotificationToggle.IsEnabled = true;
                
                if (Settings.SubscribedToLocation)
                {
                    NotificationToggle.On = true;
                    return;
                }

                // Setting On here raises OnChanged, which unsubscribes and stores false again.
                NotificationToggle.On = false;
                return;
            }
            
            NotificationToggle.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            if (Settings.PreferredLocation == "")
            {
                NotificationToggle.IsEnabled = false;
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

        void Notification_OnChanged(object sender, ToggledEventArgs e)
        {
            if (e.Value)
            {
                // Subscribes to the topic named by the favourite location; the stored flag follows
                // the switch.
                CrossFirebasePushNotification.Current.Subscribe(Settings.PreferredLocation);
                Settings.SubscribedToLocation = true;
                return;
            }
          
            CrossFirebasePushNotification.Current.Unsubscribe(Settings.PreferredLocation);
            Settings.SubscribedToLocation = false;
        }

        private void NotificationToggle_Tapped(object sender, EventArgs e)
        {
            var toggle = (SwitchCell) sender;
            if (toggle.On)
            {
                // Tapping the row flips the switch, which in turn raises OnChanged.
                toggle.On = false;
                return;    
            }
            toggle.On = true;
        }
    }
}
