using ElneTro.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PersonalSettingsPage : ContentPage
    {
        /// <summary>
        /// The entries start with the saved name, e-mail and phone.
        /// </summary>
        public PersonalSettingsPage()
        {
            InitializeComponent();

            ShowSaved();
        }

        void ShowSaved()
        {
            NameEntry.Text = Settings.Name;
            EmailEntry.Text = Settings.Email;
            PhoneEntry.Text = Settings.Phone;
        }

        void Save_Clicked(object sender, EventArgs e)
        {
            Settings.Name = NameEntry.Text ?? string.Empty;
            Settings.Email = EmailEntry.Text ?? string.Empty;
            Settings.Phone = PhoneEntry.Text ?? string.Empty;
        }

        /// <summary>
        /// Clears the saved settings and the web view's cookies, then shows what is left.
        /// </summary>
        void Clear_Clicked(object sender, EventArgs e)
        {
            Settings.ClearEverything();
            DependencyService.Get<IDeviceSpecificService>()?.ClearCookies();

            ShowSaved();
        }
    }
}
