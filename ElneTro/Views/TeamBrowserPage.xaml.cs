/*
 * Shows a web view that loads an application page for a guid passed by constructor or by Shell
 * query parameter. Setting SentUrl rebuilds the web view's source at once. Navigation events
 * toggle the view model's IsBusy flag. Back actions step through web history before leaving the
 * page.
 */
using ElneTro.Models;
using ElneTro.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(SentUrl), "SentUrl")]
    public partial class TeamBrowserPage : ContentPage
    {
        string sentUrl = string.Empty;
        public string SentUrl
        {
            get => sentUrl;
            set
            {
                sentUrl = value;
                SetBrowserSource(sentUrl);
            }
        }

        void SetBrowserSource(string sentUrl)
        {
            // The value is inserted as the guid query value without escaping.
            teamWebView.Source = $"https://jobs.example/apply/?guid={sentUrl}&fromApp";
        }

        TeamBrowserViewModel _viewModel;

        public TeamBrowserPage(string url, string title)
        {
            InitializeComponent();
            BindingContext = _viewModel = new TeamBrowserViewModel();
            // This must follow InitializeComponent, because the setter uses teamWebView, which is
            // created there.
            SentUrl = url;
            Title = title;
            Shell.SetNavBarIsVisible(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so only web history moves. False
            // lets the page close normally.
            if (teamWebView.CanGoBack)
            {
                teamWebView.GoBack();
                return true;
            }
            return false;
        }

        async void GoBack(object sender, EventArgs e)
        {
            // This mirrors the hardware back handling, but it pops the page itself once no history
            // remains.
            if (teamWebView.CanGoBack)
            {
                teamWebView.GoBack();
            }
            else
            {
                Navigation.PopAsync();
            }
        }

        private void teamWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Busy is set when navigation starts and cleared here when it finishes.
            _viewModel.IsBusy = false;
        }

        private void teamWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            _viewModel.IsBusy = true;
        }
    }
}
