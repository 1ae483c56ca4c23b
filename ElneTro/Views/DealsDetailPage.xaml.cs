using ElneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DealsDetailPage : ContentPage
    {
        DealsDetailViewModel _viewModel;

        /// <summary>
        /// Shell hands the ItemId query value on to the view model, which loads the deal.
        /// </summary>
        public DealsDetailPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new DealsDetailViewModel();
        }
    }
}
