// Stand-in for the Xamarin.Forms.GoogleMaps package: the map view. It draws nothing; it keeps its
// pins, camera, region and selection, and raises the map's events. SendInfoWindowClicked lets the
// platform stand-in or a test click a pin's info window as a user would.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// A map of pins.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty InitialCameraUpdateProperty =
            BindableProperty.Create(nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map));

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty MyLocationEnabledProperty =
            BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty IsTrafficEnabledProperty =
            BindableProperty.Create(nameof(IsTrafficEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty SelectedPinProperty =
            BindableProperty.Create(nameof(SelectedPin), typeof(Pin), typeof(Map), null,
                propertyChanged: (map, oldValue, newValue) =>
                    ((Map)map).SelectedPinChanged?.Invoke(map, new SelectedPinChangedEventArgs((Pin)newValue)));

        public Map()
        {
            Pins.CollectionChanged += OnPinsChanged;
        }

        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;

        public event EventHandler<InfoWindowClickedEventArgs> InfoWindowClicked;

#pragma warning disable CS0067 // Raised only by a user's long press, which nothing here stands for.
        public event EventHandler<InfoWindowLongClickedEventArgs> InfoWindowLongClicked;
#pragma warning restore CS0067

        /// <summary>
        /// Where the camera starts when the map is first shown.
        /// </summary>
        public CameraUpdate InitialCameraUpdate
        {
            get => (CameraUpdate)GetValue(InitialCameraUpdateProperty);
            set => SetValue(InitialCameraUpdateProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public bool IsTrafficEnabled
        {
            get => (bool)GetValue(IsTrafficEnabledProperty);
            set => SetValue(IsTrafficEnabledProperty, value);
        }

        /// <summary>
        /// The pin whose info window is open, or null; a change raises SelectedPinChanged.
        /// </summary>
        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public UiSettings UiSettings { get; } = new UiSettings();

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>
        /// The region MoveToRegion last moved to, or null.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }

        /// <summary>
        /// Clicks the info window of a pin, raising InfoWindowClicked.
        /// </summary>
        public void SendInfoWindowClicked(Pin pin)
        {
            InfoWindowClicked?.Invoke(this, new InfoWindowClickedEventArgs(pin));
        }

        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A pin taken off the map can no longer be the selected one.
            if (SelectedPin != null && !Pins.Contains(SelectedPin))
            {
                SelectedPin = null;
            }
        }
    }

    /// <summary>
    /// The map's own controls.
    /// </summary>
    public class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;

        public bool MapToolbarEnabled { get; set; }
    }

    /// <summary>
    /// Tells which pin is selected now (null for none).
    /// </summary>
    public class SelectedPinChangedEventArgs : EventArgs
    {
        public SelectedPinChangedEventArgs(Pin selectedPin)
        {
            SelectedPin = selectedPin;
        }

        public Pin SelectedPin { get; }
    }

    /// <summary>
    /// Tells whose info window was clicked.
    /// </summary>
    public class InfoWindowClickedEventArgs : EventArgs
    {
        public InfoWindowClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    /// <summary>
    /// Tells whose info window was long-clicked.
    /// </summary>
    public class InfoWindowLongClickedEventArgs : EventArgs
    {
        public InfoWindowLongClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }
}
