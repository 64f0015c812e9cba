/*
 * Base view model for a location's detail panel. It holds the location, the user's last position
 * and compass heading, and derives a distance string and a relative bearing from them. The
 * constructor subscribes to changes on the location, the favourites repository and the settings
 * view model, and it re-raises property-changed notifications so bindings refresh. Dispose removes
 * those handlers, and until it runs, those sources keep a reference to this instance. The command
 * and height values are bindable properties set from outside.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LannoVan.Core.Api.Entities;
using LannoVan.Core.Controls;
using LannoVan.Core.Database;
using LannoVan.Core.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.Core.ViewModels.Details
{
    public abstract class LocationDetailViewModel : LocationViewModelBase, IDisposable
    {
        private readonly FavouritesRepository favouritesRepository;
        private readonly ILocationImageResolver locationImageResolver;
        private readonly AtmSettingsViewModel settingsViewModel;
        private float userHeading;
        private Position userLastPosition;

        protected LocationDetailViewModel(LocationBase location, Position userLastPosition, float userHeading,
            AtmSettingsViewModel settingsViewModel, FavouritesRepository favouritesRepository,
            ILocationImageResolver locationImageResolver)
        {
            // The settings, the favourites repository and the location are required and throw on
            // null. The image resolver is stored unchecked, and the base LocationImage and
            // LocationImageHeight call it directly.
            this.settingsViewModel = settingsViewModel ?? throw new ArgumentNullException(nameof(settingsViewModel));
            this.favouritesRepository = favouritesRepository ?? throw new ArgumentNullException(nameof(favouritesRepository));
            this.locationImageResolver = locationImageResolver;
            this.userHeading = userHeading;
            this.userLastPosition = userLastPosition;

            Location = location ?? throw new ArgumentNullException(nameof(location));

            ContentGestureRecognizers = new ObservableCollection<IGestureRecognizer>();

            // These three subscriptions stay in place until Dispose is called.
            Location.PropertyChanged += Location_PropertyChanged;
            this.favouritesRepository.CollectionChanged += FavouritesRepository_CollectionChanged;
            this.settingsViewModel.PropertyChanged += SettingsViewModel_PropertyChanged;
        }

        public ICommand CloseCommand { get; set; }

        public ObservableCollection<IGestureRecognizer> ContentGestureRecognizers { get; }

        public ICommand DirectionsButtonClickCommand
        {
            get => (ICommand)this.GetValue(DirectionsButtonClickCommandProperty);
            set => this.SetValue(DirectionsButtonClickCommandProperty, value);
        }

        public ICommand FavouritesButtonClickCommand
        {
            get => (ICommand)this.GetValue(FavouritesButtonClickCommandProperty);
            set => this.SetValue(FavouritesButtonClickCommandProperty, value);
        }

        public ICommand FeedbackButtonClickCommand
        {
            get => (ICommand)this.GetValue(FeedbackButtonClickCommandProperty);
            set => this.SetValue(FeedbackButtonClickCommandProperty, value);
        }

        public ICommand FocusHeadingCommand { get; set; }

        /// <summary>
        /// HeightProperty is OneWayToSource, so the bound view writes its height into this property
        /// rather than reading it.
        /// </summary>
        public double Height
        {
            get => (double)this.GetValue(HeightProperty);
            set => this.SetValue(HeightProperty, value);
        }

        public double Direction
        {
            get
            {
                if (HasDirection)
                {
                    // The bearing formula needs radians, so degrees are multiplied by pi/180
                    // first.
                    double lat1 = userLastPosition.Latitude * Math.PI / 180.0;
                    double lat2 = Location.Latitude * Math.PI / 180.0;

                    double lng1 = userLastPosition.Longitude * Math.PI / 180.0;
                    double lng2 = Location.Longitude * Math.PI / 180.0;

                    // This is the initial great-circle bearing, atan2(sin Δlng·cos lat2, cos
                    // lat1·sin lat2 − sin lat1·cos lat2·cos Δlng), in the range −180 to 180
                    // degrees from north. For example, a user at (0,0) and a location at (0,1)
                    // give y = sin 1°, x = 0, which makes 90°, due east.
                    var y = Math.Sin(lng2 - lng1) * Math.Cos(lat2);
                    var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lng2 - lng1);
                    double radiansDir = Math.Atan2(y, x);
                    double solution = radiansDir * 180.0 / Math.PI; //Convert radians to degrees
                    
                    // Subtracting the heading turns the compass bearing into an angle relative to
                    // the direction the user faces.
                    solution -= userHeading;

                    // In C#, % keeps the sign of the left operand, so negative results stay
                    // negative. For example, a bearing of 10 and a heading of 350 give −340, which
                    // returns as −340.0.
                    return Math.Round(solution % 360, 1);
                }
                else
                {
                    // Without a heading or a known position there is no bearing, so the value is
                    // 0.
                    return 0.0;
                }
            }
        }

        public string DistanceFromUser
        {
            get
            {
                if (HasDistance)
                {
                    Position locationPosition = new Position(Location.Latitude, Location.Longitude);
                    Distance distance = userLastPosition.DistanceFrom(locationPosition);

                    // The setting is compared with the enum member's name, and any other value
                    // falls through to kilometres. For example, 1.5 km gives "1.50 kilometers
                    // away". The number uses the current culture's decimal separator.
                    if (settingsViewModel.DistanceUnits == DistanceUnits.Miles.ToString())
                    {
                        return distance.Miles.ToString("0.00") + " miles away";
                    }
                    else
                    {
                        return distance.Kilometers.ToString("0.00") + " kilometers away";
                    }
                }

                // When the position is unknown the result is an empty string, not null.
                return "";
            }
        }

        public string FavouriteIcon => IsFavourite ? "FavouriteFilled.png" : "FavouriteUnfilled.png";

        /// <summary>
        /// A NaN heading means no compass reading is available.
        /// </summary>
        public bool HasDirection => !float.IsNaN(userHeading) && HasDistance;

        /// <summary>
        /// The default Position (0,0) stands for "unknown", so a user exactly at 0,0 gets no
        /// distance.
        /// </summary>
        public bool HasDistance => userLastPosition != default(Position);

        public bool IsFavourite
        {
            // Favourite state is kept in App.FavouriteLocations rather than in this instance.
            // Bindings learn of changes through FireIsFavouritePropertyChanged.
            get => App.FavouriteLocations.Contains(Location);
            set => App.FavouriteLocations.Set(Location, value);
        }

        public float UserHeading
        {
            get => this.userHeading;
            set
            {
                // Every property derived from the heading is re-raised, so the bearing arrow
                // updates.
                this.userHeading = value;
                this.OnPropertyChanged(nameof(HasDistance));
                this.OnPropertyChanged(nameof(HasDirection));
                this.OnPropertyChanged(nameof(UserHeading));
                this.OnPropertyChanged(nameof(Direction));
            }
        }

        public Position UserLastPosition
        {
            get => this.userLastPosition;
            set
            {
                // A new position changes the distance, the bearing and both availability flags, so
                // all of them are re-raised.
                this.userLastPosition = value;
                this.OnPropertyChanged(nameof(HasDistance));
                this.OnPropertyChanged(nameof(HasDirection));
                this.OnPropertyChanged(nameof(UserLastPosition));
                this.OnPropertyChanged(nameof(DistanceFromUser));
                this.OnPropertyChanged(nameof(Direction));
            }
        }

        public virtual string LocationImage => locationImageResolver.GetImageFilename(Location);

        public virtual string LocationImageHeight => locationImageResolver.GetImageHeight(Location);

        public virtual string LocationImageWidth => "24";

        public void Dispose()
        {
            // Detaches the same three handlers attached in the constructor.
            Location.PropertyChanged -= Location_PropertyChanged;
            this.favouritesRepository.CollectionChanged -= FavouritesRepository_CollectionChanged;
            this.settingsViewModel.PropertyChanged -= SettingsViewModel_PropertyChanged;
        }

        /// <summary>
        /// Raises IsFavourite together with FavouriteIcon, because the icon name is derived from
        /// it.
        /// </summary>
        internal void FireIsFavouritePropertyChanged()
        {
            this.OnPropertyChanged(nameof(IsFavourite));
            this.OnPropertyChanged(nameof(FavouriteIcon));
        }

        private void FavouritesRepository_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Gathers the added and removed items, either of which may be null (for example on a
            // reset), flattens them and checks whether this location is among them. The Cast
            // throws if the items are not LocationBase.
            if(new[]
            {
                e.NewItems?.Cast<LocationBase>(),
                e.OldItems?.Cast<LocationBase>()
            }.Where(a => a != null).SelectMany(a => a).Contains(Location))
            {
                FireIsFavouritePropertyChanged();
            }
        }

        /// <summary>
        /// Re-raises the change with a prefix, so a change to "Name" on the location is announced
        /// as "Location.Name".
        /// </summary>
        private void Location_PropertyChanged(object s, PropertyChangedEventArgs e) => OnPropertyChanged("Location." + e.PropertyName);

        private void SettingsViewModel_PropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // Any settings change, such as the distance units, refreshes the distance text and the
            // properties it depends on.
            this.OnPropertyChanged(nameof(UserLastPosition));
            this.OnPropertyChanged(nameof(DistanceFromUser));
            this.OnPropertyChanged(nameof(HasDistance));
        }

        public static readonly BindableProperty DirectionsButtonClickCommandProperty = BindableProperty.Create(
            nameof(DirectionsButtonClickCommand),
            typeof(ICommand),
            typeof(LocationDetailViewModel),
            null,
            BindingMode.OneWay);

        public static readonly BindableProperty FavouritesButtonClickCommandProperty = BindableProperty.Create(
            nameof(FavouritesButtonClickCommand),
            typeof(ICommand),
            typeof(LocationDetailViewModel),
            null,
            BindingMode.OneWay);

        public static readonly BindableProperty FeedbackButtonClickCommandProperty = BindableProperty.Create(
            nameof(FeedbackButtonClickCommand),
            typeof(ICommand),
            typeof(LocationDetailViewModel),
            null,
            BindingMode.OneWay);

        public static readonly BindableProperty HeightProperty = BindableProperty.Create(
            nameof(Height),
            typeof(double),
            typeof(LocationDetailViewModel),
            null,
            BindingMode.OneWayToSource);
    }
}
