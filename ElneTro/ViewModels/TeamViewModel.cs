using ElneTro.Models;
using ElneTro.Views;
using Xamarin.Forms;

namespace ElneTro.ViewModels
{
    /// <summary>
    /// Team page: the hiring locations, each opening its jobs site.
    /// </summary>
    public class TeamViewModel : BaseViewModel
    {
        public Command<RemoteJson> JoinTeamTapped { get; }

        public TeamViewModel()
        {
            Title = "Join Our Team";
            JoinTeamTapped = new Command<RemoteJson>(OnJoinTeamSelected);
        }

        /// <summary>
        /// Setting IsBusy starts the page's RefreshView, which runs HiringLoadCommand.
        /// </summary>
        public void OnAppearing()
        {
            IsBusy = true;
        }

        async void OnJoinTeamSelected(RemoteJson remoteJson)
        {
            if (remoteJson == null)
                return;

            await Shell.Current.Navigation.PushAsync(new TeamBrowserPage(remoteJson.Id, remoteJson.LocationName));
        }
    }
}
