namespace ElneTro.ViewModels
{
    /// <summary>
    /// Team browser page: the page shows a location's jobs site and sets IsBusy while it loads.
    /// </summary>
    public class TeamBrowserViewModel : BaseViewModel
    {
        public TeamBrowserViewModel()
        {
            Title = "Join Our Team";
        }

        /// <summary>
        /// Nothing to load: the page's web view drives IsBusy through its navigation events.
        /// </summary>
        public void OnAppearing()
        {
        }
    }
}
