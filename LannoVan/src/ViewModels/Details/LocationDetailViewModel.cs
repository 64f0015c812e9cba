/*
 * Backs a map location detail panel: it holds the location with the user's last position and
 * heading, and turns them into distance text and a bearing relative to the heading. Button
 * commands and the panel height are stored through the inherited GetValue and SetValue, while the
 * other values are plain properties. The constructor subscribes to change events on the location,
 * the favourites repository and the settings, and each handler re-raises notices for the
 * properties that depend on that source. Callers update UserLastPosition and UserHeading as fixes
 * arrive and call Dispose when the panel closes.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using LannoVan.Api.Entities;
using LannoVan.Database;
using LannoVan.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace LannoVan.ViewModels.Details
{
    /// <summary>
    /// Base for detail panels; it subscribes to location, favourites and settings events, so
    /// Dispose must be called to unsubscribe, or the shared repository and settings keep this panel
    /// alive.
    /// </summary>
    public abstract class LocationDetailViewModel : LocationViewModelBase, IDisposable
    {
        /// <summary>
        /// These commands are bindable properties, so setting one raises change notice;
        /// CloseCommand and FocusHeadingCommand are plain auto-properties and raise nothing when
        /// reassigned.
        /// </summary>
        public static readonly BindableProperty DirectionsButtonClickCommandProperty = BindableProperty.Create(nameof(DirectionsButtonClickCommand), typeof(ICommand), typeof(LocationDetailViewModel), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty FavouritesButtonClickCommandProperty = BindableProperty.Create(nameof(FavouritesButtonClickCommand), typeof(ICommand), typeof(LocationDetailViewModel), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty FeedbackButtonClickCommandProperty = BindableProperty.Create(nameof(FeedbackButtonClickCommand), typeof(ICommand), typeof(LocationDetailViewModel), defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// OneWayToSource: the view pushes its measured height into this property; the view model
        /// never drives it.
        /// </summary>
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(LocationDetailViewModel), defaultBindingMode: BindingMode.OneWayToSource);

        private readonly FavouritesRepository favouritesRepository;
        private readonly ILocationImageResolver locationImageResolver;
        private readonly AtmSettingsViewModel settingsViewModel;
        /// <summary>
        /// Heading and position start as the constructor values and change only through the
        /// UserHeading and UserLastPosition setters, which raise notices for the properties that
        /// depend on them.
        /// </summary>
        private float userHeading;
        private Position userLastPosition;

        protected LocationDetailViewModel(LocationBase location, Position userLastPosition, float userHeading, AtmSettingsViewModel settingsViewModel, FavouritesRepository favouritesRepository, ILocationImageResolver locationImageResolver)
        {
            // Settings and repository must not be null because the constructor subscribes to both;
            // the image resolver is stored without a check and is read only by LocationImage.
            this.settingsViewModel = settingsViewModel ?? throw new ArgumentNullException(nameof(settingsViewModel));
            this.favouritesRepository = favouritesRepository ?? throw new ArgumentNullException(nameof(favouritesRepository));
            this.locationImageResolver = locationImageResolver;
            this.userHeading = userHeading;
            this.userLastPosition = userLastPosition;
            // Location is checked here so that the handler can be attached to it in the next
            // steps.
            Location = location ?? throw new ArgumentNullException(nameof(location));
            ContentGestureRecognizers = new ObservableCollection<IGestureRecognizer>();

            // Each handler attached here has a matching removal in Dispose; a new subscription
            // needs the same pairing.
            Location.PropertyChanged += Location_PropertyChanged;
            this.favouritesRepository.CollectionChanged += FavouritesRepository_CollectionChanged;
            this.settingsViewModel.PropertyChanged += SettingsViewModel_PropertyChanged;
        }

        public ICommand CloseCommand { get; set; }

        public ObservableCollection<IGestureRecognizer> ContentGestureRecognizers { get; }

        public ICommand DirectionsButtonClickCommand 
        {
            get => (ICommand)GetValue(DirectionsButtonClickCommandProperty);
            set => SetValue(DirectionsButtonClickCommandProperty, value);
        }

        public ICommand FavouritesButtonClickCommand 
        {
            get => (ICommand)GetValue(FavouritesButtonClickCommandProperty);
            set => SetValue(FavouritesButtonClickCommandProperty, value);
        }

        public ICommand FeedbackButtonClickCommand 
        {
            get => (ICommand)GetValue(FeedbackButtonClickCommandProperty);
            set => SetValue(FeedbackButtonClickCommandProperty, value);
        }
        
        public double Height 
        {
            get => (double)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }

        public ICommand FocusHeadingCommand { get; set; }

        /// <summary>
        /// Same bearing sum as the list row: initial great-circle bearing less heading, rounded to
        /// 0.1 degree, with a signed range of -360 to 360.
        /// </summary>
        public double Direction // GET-ONLY
        {
            get
            {
                if (!HasDirection)
                    return 0;

                // Degrees are converted to radians for the trigonometric functions.
                var lat1 = userLastPosition.Latitude * Math.PI / 180;
                var lat2 = Location.Latitude * Math.PI / 180;

                var lon1 = userLastPosition.Longitude * Math.PI / 180;
                var lon2 = Location.Longitude * Math.PI / 180;

                // Atan2 returns -180 to 180 degrees. For a user at (0,0) and a location at (0,1),
                // y is sin(1°) ≈ 0.01745 and x is 0, so the bearing is 90.
                var y = Math.Sin(lon2 - lon1) * Math.Cos(lat2);
                var x = ((Math.Cos(lat1) * Math.Sin(lat2)) - (Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1)));
                var bearing = Math.Atan2(y, x) * 180 / Math.PI;

                // The C# remainder keeps the sign of the dividend. A bearing of 90 with heading
                // 100 gives -10. A bearing of -170 with heading 300 gives -470 % 360 = -110.
                var relativeBearing = (bearing - userHeading) % 360;

                return Math.Round(relativeBearing, 1);
            }
        }

        public string DistanceFromUser // GET-ONLY
        {
            get
            {
                // Without a position the text is empty, not a zero distance.
                if (!HasDistance)
                    return "";

                var locationPosition = new Position(Location.Latitude, Location.Longitude);

                var distance = userLastPosition.DistanceFrom(locationPosition);

                // The unit setting is a string compared with the enum name, so any other value,
                // null included, shows kilometres; 1.5 miles gives "1.50 miles away".
                if (settingsViewModel.DistanceUnits == Controls.DistanceUnits.Miles.ToString())
                    return $"{distance.Miles.ToString("0.00")} miles away";
                else
                    return $"{distance.Kilometers.ToString("0.00")} kilometers away";
            }
        }

        /// <summary>
        /// FireIsFavouritePropertyChanged raises this together with IsFavourite so the icon follows
        /// the favourite state.
        /// </summary>
        public string FavouriteIcon => IsFavourite ? "FavouriteFilled.png" : "FavouriteUnfilled.png";

        /// <summary>
        /// Heading is a float here; a NaN heading passed in by the caller keeps the direction
        /// hidden.
        /// </summary>
        public bool HasDirection => !float.IsNaN(userHeading) && HasDistance;

        /// <summary>
        /// A default Position is latitude and longitude zero, so a user exactly at 0,0 counts as
        /// having no position.
        /// </summary>
        public bool HasDistance => userLastPosition != default(Position);

        public bool IsFavourite
        {
            // Reads and writes the app-wide favourites store; change notice arrives through the
            // repository CollectionChanged handler, not from this setter.
            get => App.FavouriteLocations.Contains(Location);
            set => App.FavouriteLocations.Set(Location, value);
        }

        public float UserHeading
        {
            get
            {
                return userHeading;
            }
            set
            {
                // There is no equality check, so every assignment raises all four notices, even
                // for an unchanged heading.
                userHeading = value;

                OnPropertyChanged(nameof(HasDistance));
                OnPropertyChanged(nameof(HasDirection));
                OnPropertyChanged(nameof(UserHeading));
                OnPropertyChanged(nameof(Direction));
            }
        }

        public Position UserLastPosition
        {
            get
            {
                return userLastPosition;
            }
            set
            {
                // A new position changes both distance and direction, so both are raised along
                // with the flags that gate them.
                userLastPosition = value;

                OnPropertyChanged(nameof(HasDistance));
                OnPropertyChanged(nameof(HasDirection));
                OnPropertyChanged(nameof(UserLastPosition));
                OnPropertyChanged(nameof(DistanceFromUser));
                OnPropertyChanged(nameof(Direction));
            }
        }

        /// <summary>
        /// Virtual so a subclass can pick its own image; the base passes the location to the
        /// resolver.
        /// </summary>
        public virtual string LocationImage => locationImageResolver.GetImageFilename(Location);

        public void Dispose()
        {
            // Removes the same handlers the constructor attached, in the same order.
            Location.PropertyChanged -= Location_PropertyChanged;
            favouritesRepository.CollectionChanged -= FavouritesRepository_CollectionChanged;
            settingsViewModel.PropertyChanged -= SettingsViewModel_PropertyChanged;
        }

        /// <summary>
        /// Internal, so code elsewhere in the assembly can force the favourite state to refresh;
        /// the repository handler below also calls it.
        /// </summary>
        internal void FireIsFavouritePropertyChanged()
        {
            OnPropertyChanged(nameof(IsFavourite));
            OnPropertyChanged(nameof(FavouriteIcon));
        }

        private void FavouritesRepository_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Either list may be null depending on the action, for example Reset carries neither,
            // so nulls are filtered before flattening.
            var collections = new[]
                              {
                                  e.NewItems?.Cast<LocationBase>(),
                                  e.OldItems?.Cast<LocationBase>()
                              };

            // Refreshes only when this location was added or removed; the match uses the entity's
            // Equals.
            if (collections.Where(a => a != null).SelectMany(a => a).Contains(Location)) // if location equals
                FireIsFavouritePropertyChanged();
        }

        private void Location_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A location change such as Title is raised as "Location.Title", so only bindings
            // using that dotted name react; derived properties like DistanceFromUser are not
            // re-raised here.
            OnPropertyChanged($"{nameof(Location)}.{e.PropertyName}");
        }

        private void SettingsViewModel_PropertyChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Settings changes can switch the distance unit, so the distance text is re-raised.
            OnPropertyChanged(nameof(UserLastPosition));
            OnPropertyChanged(nameof(DistanceFromUser));
            OnPropertyChanged(nameof(HasDistance));
        }
    }
}
