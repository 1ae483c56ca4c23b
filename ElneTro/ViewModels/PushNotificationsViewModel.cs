namespace ElneTro.ViewModels
{
    /// <summary>
    /// Push notifications page: the page's switch handles the favourite's topic itself.
    /// </summary>
    public class PushNotificationsViewModel : BaseViewModel
    {
        public PushNotificationsViewModel()
        {
            Title = "Push Notifications";
        }
    }
}
