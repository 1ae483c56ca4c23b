using ElneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealsPage : ContentPage
    {
        DealsViewModel _viewModel;

        public DealsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new DealsViewModel();
        }

        /// <summary>
        /// The view model sets IsBusy here, so the RefreshView loads the deals each time the tab
        /// is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
