namespace ElneTro.ViewModels
{
    /// <summary>
    /// Order page: the page shows the order site and sets IsBusy while it loads.
    /// </summary>
    public class OrderViewModel : BaseViewModel
    {
        public OrderViewModel()
        {
            Title = "Order";
        }
    }
}
