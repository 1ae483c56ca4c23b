/*
 * Shared view-model base that loads restaurant locations, hiring locations and deals from data
 * stores resolved through DependencyService into observable collections, exposes commands for
 * views to bind, and navigates through Shell. Each location load clears its collection, fetches,
 * puts the saved preferred location first and the rest by distance, then fills the collection. The
 * location and hiring loads can also jump straight to a detail page when only one location exists.
 * IsBusy is raised around loads, and AutoNavigated records that an automatic jump already happened
 * on this instance. Properties notify bindings through SetProperty and OnPropertyChanged.
 */
using ElneTro.Models;
using ElneTro.Services;
using ElneTro.Views;
using Newtonsoft.Json;
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneTro.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set after the first automatic navigation so later reloads on this instance show the list
        /// instead of jumping away again.
        /// </summary>
        private bool autoNavigated = false;
        private bool isBusy = false;
        /// <summary>
        /// Guards only the deal load; a deal load started while another is running returns at once.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Show-all toggle for deals; false keeps only deals for the preferred location.
        /// </summary>
        private bool loadAll;
        private string menuUrl = string.Empty;
        private string orderUrl = string.Empty;
        private string orgUrl = string.Empty;
        private string title = string.Empty;
        public Command HiringLoadCommand { get; }
        public ObservableCollection<RemoteJson> HiringLocationInfo { get; }
        public ObservableCollection<RemoteJson> LocationInfo { get; }
        public ObservableCollection<Promos> DealInfo { get; }
        public Command LocationLoadCommand { get; }
        public Command DealLoadCommand { get; }
        public Command EmptyDealItemTapped { get; }
        public Command ShowAllTapped { get; }

        public Command<RemoteJson> LocationItemTapped { get; }
        public Command<Promos> DealItemTapped { get; }
        public Command AccountInfoTapped { get; }
        public BaseViewModel()
        {
            LocationInfo = new ObservableCollection<RemoteJson>();
            LocationLoadCommand = new Command(async () => await ExecuteLocationLoadCommand());
            LocationItemTapped = new Command<RemoteJson>(OnLocationItemSelected);
            DealInfo = new ObservableCollection<Promos>();
            // The command parameter is cast to bool, so bindings must pass a boxed bool; it
            // decides whether every deal or only the preferred location's deals load.
            DealLoadCommand = new Command(async x => await ExecuteDealLoadCommand((bool)x));
            DealItemTapped = new Command<Promos>(OnDealItemSelected);
            EmptyDealItemTapped = new Command(OnEmptyDealItemSelected);
            ShowAllTapped = new Command(OnShowAllTapped);
            AccountInfoTapped = new Command(ExecuteAccountInfo);
            HiringLoadCommand = new Command(async () => await ExecuteHiringLoadCommand());
            HiringLocationInfo = new ObservableCollection<RemoteJson>();
        }
        /// <summary>
        /// Flips LoadAll and reloads, so each tap alternates between all deals and the preferred
        /// location's deals; taps while busy are ignored.
        /// </summary>
        async void OnShowAllTapped()
        {
            if (IsBusy)
                return;

            LoadAll = !LoadAll;
            await ExecuteDealLoadCommand(LoadAll);
        }

        /// <summary>
        /// Rebuilds DealInfo from the promos store. Without showAll, a deal that has a
        /// ValidLocations list is kept if the list contains the preferred location id, and a deal
        /// without one is kept if its RestId equals that id.
        /// </summary>
        async Task ExecuteDealLoadCommand(bool showAll)
        {
            if (isLoading)
                return;
            isLoading = true;
            IsBusy = true;
            try
            {
                // Cleared before fetching, so a failed fetch leaves the list empty; errors are
                // swallowed and only the busy flags are reset.
                DealInfo.Clear();
                var items = await RemotePromosDataStore.GetAsync();
                foreach (var item in items)
                {
                    if (!showAll)
                    {
                        if (item.ValidLocations != null)
                        {
                            if (item.ValidLocations.Contains(Settings.PreferredLocation))
                                DealInfo.Add(item);
                        }
                        else if (item.RestId == Settings.PreferredLocation)
                            DealInfo.Add(item);
                    }
                    else
                        DealInfo.Add(item);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                isLoading = false;
            }
        }


        /// <summary>
        /// Fills LocationInfo with the preferred location first and the others by ascending
        /// DistanceFromMe. Example: locations A, B and C with B saved gives B, then A and C by
        /// distance, and with navigate set the first call opens the map page. When navigate is
        /// false the list is only refreshed.
        /// </summary>
        public async Task ExecuteLocationLoadCommand(bool navigate = true)
        {
            IsBusy = true;

            try
            {
                LocationInfo.Clear();
                var multipleLocations = await RemoteDataStore.GetAsync(true);
                var items = multipleLocations;
                var preffered = items;
                bool singleLocation = false;
                if (items.Count() == 1) //Detemine if we have a single location
                    singleLocation = true;
                else
                    singleLocation = false;

                if (Settings.PreferredLocation != "")//Check if we have a location saved
                {
                    // These are deferred LINQ queries over the fetched sequence, run again at
                    // every Count or FirstOrDefault below; without a saved location preffered
                    // stays the full list.
                    preffered = items.Where(f => f.Id == Settings.PreferredLocation);
                    items = items.Where(f => f.Id != Settings.PreferredLocation);

                }
                var sorted = items.OrderBy(i => i.DistanceFromMe);

                // A saved location missing from the list adds nothing.
                if (Settings.PreferredLocation != "" && preffered.Count() > 0)
                {
                    LocationInfo.Add(preffered.FirstOrDefault());
                }

                foreach (var item in sorted)
                {
                    LocationInfo.Add(item);
                }

                if (navigate)
                {
                    // With one location overall: if it is the saved one, or nothing is saved,
                    // preffered holds it; if another id is saved, preffered is empty and the next
                    // branch finds it in items. Either way the detail route receives that
                    // location's Id.
                    if (singleLocation && preffered.Count() == 1 && !AutoNavigated)
                    {
                        await Shell.Current.GoToAsync($"AboutDetailPage?ItemId={preffered.FirstOrDefault().Id}");
                        AutoNavigated = true;
                    }
                    else if (singleLocation && items.Count() == 1 && !AutoNavigated)
                    {
                        await Shell.Current.GoToAsync($"AboutDetailPage?ItemId={items.FirstOrDefault().Id}");
                        AutoNavigated = true;
                    }
                    else
                    {
                        if (!AutoNavigated)
                        {
                            // More than one location, or none, opens the map page, once per
                            // instance.
                            await Shell.Current.GoToAsync("//AboutPage/GMapPage");
                            AutoNavigated = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                // Raised explicitly for LocationInfo even though the collection itself reports
                // each add.
                OnPropertyChanged(nameof(LocationInfo));
            }
        }


        /// <summary>
        /// Same ordering as the location load, but restricted to locations with IsHiringEnabled,
        /// and it pushes a TeamBrowserPage instead of a Shell route.
        /// </summary>
        async Task ExecuteHiringLoadCommand()
        {
            IsBusy = true;
            try
            {
                HiringLocationInfo.Clear();
                var multipleLocations = await RemoteDataStore.GetAsync(true);
                bool singleLocation = false;
                // Counted before the hiring filter, so a single location with hiring disabled
                // leaves both queries empty and nothing opens.
                if (multipleLocations.Count() == 1) //Detemine if we have a single location
                    singleLocation = true;
                else
                    singleLocation = false;
                var items = multipleLocations.Where(f => f.IsHiringEnabled); //Only locations with hiring enabled
                var preffered = items;

                if (Settings.PreferredLocation != "")//Check if we have a location saved
                {
                    preffered = items.Where(f => f.Id == Settings.PreferredLocation);
                    items = items.Where(f => f.Id != Settings.PreferredLocation);
                }

                var sorted = items.OrderBy(i => i.DistanceFromMe);

                if (Settings.PreferredLocation != "" && preffered.Count() > 0)
                {
                    HiringLocationInfo.Add(preffered.FirstOrDefault());
                }

                foreach (var item in sorted)
                {
                    HiringLocationInfo.Add(item);
                }

                // Unlike the location load there is no navigate flag here; AutoNavigated alone
                // stops repeat jumps.
                if ((singleLocation && preffered.Count() == 1 && !AutoNavigated) || (singleLocation && items.Count() == 1 && !AutoNavigated))
                {
                    if (!AutoNavigated)
                    {
                        // The one location is in preffered, or in items when another is saved.
                        var single = preffered.FirstOrDefault() ?? items.FirstOrDefault();
                        await Shell.Current.Navigation.PushAsync(new TeamBrowserPage(single.Id, single.LocationName));
                        AutoNavigated = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
                OnPropertyChanged(nameof(HiringLocationInfo));
            }
        }

        /// <summary>
        /// Opens the detail page for the tapped location, passing its Id as the ItemId query value;
        /// null taps are ignored.
        /// </summary>
        async void OnLocationItemSelected(RemoteJson remoteJson)
        {
            if (remoteJson == null)
                return;
            IsBusy = true;
            await Shell.Current.GoToAsync($"AboutDetailPage?ItemId={remoteJson.Id}");
        }

        async void OnDealItemSelected(Promos promo)
        {
            if (promo == null)
                return;

            // The deal's Code becomes the ItemId that the detail page loads through its query
            // property.
            await Shell.Current.GoToAsync($"DealsDetailPage?ItemId={promo.Code}");
        }

        async void OnEmptyDealItemSelected()
        {
            await Shell.Current.GoToAsync("//AboutPage");
        }

        async void ExecuteAccountInfo()
        {
            await Shell.Current.GoToAsync($"//HomePage/AccountPage");
        }
        /// <summary>
        /// Resolved from DependencyService on every access, not cached.
        /// </summary>
        public IRemoteDataStore<RemoteJson> RemoteDataStore => DependencyService.Get<IRemoteDataStore<RemoteJson>>();
        public IRemoteDataStore<Promos> RemotePromosDataStore => DependencyService.Get<IRemoteDataStore<Promos>>();

        public bool AutoNavigated
        {
            get => autoNavigated;
            set => SetProperty(ref autoNavigated, value);
        }

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        /// <summary>
        /// Waits synchronously for the full location fetch; zero or one location counts as single.
        /// </summary>
        public bool IsSingleLocation
        {
            get
            {
                if (RemoteDataStore.GetAsync().Result.Count() > 1)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// True only with two or more deals; also waits synchronously on the fetch.
        /// </summary>
        public bool IsMultipleDeals
        {
            get
            {
                if (RemotePromosDataStore.GetAsync().Result.Count() > 1)
                    return true;
                else
                    return false;
            }
        }

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }
        public bool LoadAll
        {
            get => loadAll;
            set => SetProperty(ref loadAll, value);
        }
        public string MenuUrl
        {
            get => menuUrl;
            set => SetProperty(ref menuUrl, value);
        }

        public string OrderUrl
        {
            get => orderUrl;
            set => SetProperty(ref orderUrl, value);
        }

        public string OrgUrl
        {
            get => orgUrl;
            set => SetProperty(ref orgUrl, value);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs by the type's default
        /// equality, running onChanged before the notification. Returns whether anything changed;
        /// CallerMemberName supplies the calling property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copied to a local so an unsubscribe on another thread between the null check and the
            // call cannot leave a null delegate.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
