/*
 * Exposes a Title and IsHiringEnabled. Each read of IsHiringEnabled blocks on
 * RemoteDataStore.GetAsync(true) and returns true when any returned location has hiring enabled,
 * or false for none or an empty list.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElneTro.ViewModels
{
    public class AccountViewModel : BaseViewModel
    {
        public bool IsHiringEnabled
        {
            get
            {
                var locations = RemoteDataStore.GetAsync(true);

                foreach (var location in locations.Result)
                {
                    if (location.IsHiringEnabled)
                        return true;
                }
                return false;
            }
        }

        public AccountViewModel()
        {
            Title = "Account";
        }
    }
}
