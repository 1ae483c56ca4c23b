namespace ElneTro.ViewModels
{
    /// <summary>
    /// Menu page: the page shows the menu site and sets IsBusy while it loads.
    /// </summary>
    public class MenuViewModel : BaseViewModel
    {
        public MenuViewModel()
        {
            Title = "Menu";
        }
    }
}
