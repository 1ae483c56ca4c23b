namespace ElneTro.ViewModels
{
    /// <summary>
    /// Privacy page: the page fills in the policy text itself.
    /// </summary>
    public class PrivacyViewModel : BaseViewModel
    {
        public PrivacyViewModel()
        {
            Title = "Privacy Policy";
        }
    }
}
