/*
 * Shows a map page that drops a pin for every located facility or building in the bound model's
 * portfolios, or a message when location access is missing. Once a MapPageModel arrives as the
 * binding context, the page marks it busy, which hides the map through a negated binding. It then
 * listens for portfolio changes and permission updates. When LocationPermission changes and is
 * true, the map is built once and pinned from the current portfolios. It is then centred first on
 * the last known location and then on a more accurate fix. Showing it clears the busy flag so it
 * becomes visible.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Caltevia.Manager.Mobile.Extensions;
    using Caltevia.Manager.Mobile.Forms.Extensions;
    using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
    using Caltevia.Manager.Mobile.Forms.Pages.Shared;
    using Caltevia.Manager.Mobile.Forms.ViewModels;
    using Caltevia.Manager.Mobile.Forms.Xaml;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.GoogleMaps;
    using Map = Xamarin.Forms.GoogleMaps.Map;

    public partial class MapPage : CalteviaContentPage, IProvideCustomStyle
    {
        /// <summary>
        /// Radius handed to ToGMapSpan for both the last known and the accurate location spans.
        /// </summary>
        private const double defaultRadius = 7.0;

        /// <summary>
        /// Typed binding context; stays null until a MapPageModel is assigned, and every handler
        /// below depends on it.
        /// </summary>
        private                MapPageModel model;
        /// <summary>
        /// Created at most once, only after permission is granted; while null, pin updates and map
        /// moves are skipped.
        /// </summary>
        private                Map          map;

        public MapPage()
        {
            this.InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);

            this.Disappearing += this.MapPage_Disappearing;
            // The model is only known after the binding context is set, so subscriptions to it
            // happen in that handler rather than here.
            this.BindingContextChanged += this.MapPage_BindingContextChanged;

            // Show Nearby portfolios by default
            this.buttons.SelectedIndex = 1;
        }

        private async Task CreatePageContent()
        {
            // Reached again on every LocationPermission change, so CreateMap must stay idempotent.
            if (this.model.LocationPermission)
            {
                this.CreateMap();
                // GetPosition may already move and show the map using the last known location;
                // this second move applies the more accurate span or the fallback.
                this.MoveMapTo(await this.GetPosition());
                this.ShowMap();
            }
            else
            {
                this.ShowPermissionDeniedLabel();
            }
        }

        private void MapPage_Disappearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The pin's Tag holds the coded object set in CreatePins, and it is passed as the init
        /// data of the tasks page.
        /// </summary>
        private async void MapOnInfoWindowClicked(object sender, InfoWindowClickedEventArgs args)
        {
            await App.CurrentApp.CoreMethods.PushPageModel<CodedObjectTasksPageModel>(args.Pin.Tag, animate: true);
        }

        private async void BtnFavorites_OnClicked(object sender, EventArgs e)
        {
            await App.CurrentApp.CoreMethods.PopPageModel(animate: false);
        }

        #region Binding

        /// <summary>
        /// Any non-MapPageModel context leaves model null and attaches nothing.
        /// </summary>
        private void MapPage_BindingContextChanged(object sender, EventArgs e)
        {
            this.model = this.BindingContext as MapPageModel;

            if (this.model == null)
            {
                return;
            }

            // Keeps the map hidden through its negated IsBusy binding until ShowMap clears the
            // flag.
            this.model.IsBusy = true;
            this.model.Portfolios.CollectionChanged += this.Portfolios_CollectionChanged;
            this.model.PropertyChanged += this.PageModel_PropertyChanged;
        }

        private async void PageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.model.LocationPermission))
            {
                await this.CreatePageContent();
            }
        }

        /// <summary>
        /// Only Add and Reset change the pins; other actions such as Remove leave existing pins in
        /// place. Changes arriving before the map exists are ignored, because CreateMap pins the
        /// full collection when it runs.
        /// </summary>
        private void Portfolios_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.map == null)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach (var item in e.NewItems)
                    {
                        this.CreatePins(item as PortfolioVM)
                            .ForEach(pin => this.map.Pins.Add(pin));
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    this.map.Pins.Clear();

                    break;
                }
            }
        }

        #endregion

        private void ShowPermissionDeniedLabel()
        {
            // Replaces whatever the container held, so a map that was already shown is removed as
            // well.
            var label = new Label
            {
                Text                   = App.CurrentApp.Translations.GetText("MapPage_NoGPS_Message"),
                HorizontalOptions      = LayoutOptions.CenterAndExpand,
                VerticalOptions        = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment  = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            this.mapContainer.Children.Clear();
            this.mapContainer.Children.Add(label);
        }

        private void ShowMap()
        {
            if (!(this.BindingContext is ApplicationPageModel model) || this.map == null)
            {
                return;
            }

            // Clearing busy flips the map's IsVisible to true through the NegateBooleanConverter
            // binding.
            model.IsBusy = false;

            this.mapContainer.Children.Clear();
            this.mapContainer.Children.Add(this.map);
        }

        private void CreateMap()
        {
            if (this.map != null)
            {
                return;
            }

            this.map = new Map
            {
                MyLocationEnabled    = true,
                MapType              = MapType.Street,
                VerticalOptions      = LayoutOptions.FillAndExpand,
            };

            // Binds to IsBusy on the map's binding context, which it inherits once added to the
            // page's tree, so the map is visible only while the model is not busy.
            this.map.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    nameof(this.model.IsBusy),
                    converter: new NegateBooleanConverter()));

            this.map.UiSettings.MyLocationButtonEnabled = true;
            this.map.UiSettings.ZoomControlsEnabled     = true;

            this.map.InfoWindowClicked += this.MapOnInfoWindowClicked;

            // The map is assigned above before this runs, because CreatePins adds each pin to
            // this.map directly.
            if (this.model.Portfolios != null)
            {
                this.CreatePins(this.model.Portfolios.Cast<PortfolioVM>());
            }
        }

        private async Task<MapSpan> GetPosition()
        {
            // Helsinki
            var accurateSpan = MapSpan.FromCenterAndRadius(new Position(60.169889, 24.938469), Distance.FromKilometers(10));

            try
            {
                // The cheap last known fix is shown immediately, and the slower Best-accuracy
                // request below then refines it, with a 10 second timeout.
                var location = await Geolocation.GetLastKnownLocationAsync();

                this.MoveMapTo(location.ToGMapSpan(defaultRadius));
                this.ShowMap();

                // Get a more accurate location

                location = await Geolocation.GetLocationAsync(
                    new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10))

                );

                accurateSpan = location.ToGMapSpan(defaultRadius);
            }
            catch (FeatureNotSupportedException)
            {
                // On any failure the fixed fallback span declared above is returned unchanged. An
                // exception not matched by the specific catches is swallowed silently.
                this.ShowPermissionDeniedLabel();
            }
            catch (FeatureNotEnabledException)
            {
                await this.DisplayAlert(
                    App.CurrentApp.Translations.GetText("MapPage_NoGPS_Title"),
                    App.CurrentApp.Translations.GetText("MapPage_NoGPS_Message"),
                    App.CurrentApp.Translations.GetText("MapPage_NoGPS_Dismiss"));
            }
            catch (PermissionException)
            {
                this.ShowPermissionDeniedLabel();
            }
            catch (Exception)
            {
            }

            return accurateSpan;
        }

        private void MoveMapTo(MapSpan to)
        {
            if (to == null || this.map == null)
            {
                return;
            }

            this.map.MoveToRegion(to, true);
        }

        /// <summary>
        /// Unlike the single-portfolio overload, this one also adds every pin to the map, which is
        /// why CreateMap can ignore its result.
        /// </summary>
        private IEnumerable<Pin> CreatePins(IEnumerable<PortfolioVM> portfolios)
        {
            if (portfolios != null)
            {
                return portfolios
                       .SelectMany(p => this.CreatePins(p))
                       .ForEach(pin => this.map.Pins.Add(pin));
            }

            return new List<Pin>();
        }

        private IEnumerable<Pin> CreatePins(PortfolioVM portfolio)
        {
            if (portfolio == null)
            {
                return new List<Pin>();
            }

            // Objects missing either latitude or longitude get no pin. For example, a portfolio
            // with three buildings, one lacking Longitude, yields two pins.
            return
                from codedObject in portfolio.FacilitiesAndBuildings
                where codedObject.Latitude.HasValue && codedObject.Longitude.HasValue
                select new Pin
                {
                    Tag      = codedObject,
                    Position = new Position((double)codedObject.Latitude, (double)codedObject.Longitude),
                    Label    = codedObject.Name,
                    Address  = string.Format(
                        App.CurrentApp.Translations.GetText("MapPage_OpenServiceRequestCount"),
                        codedObject.OpenServiceRequestCount),
                    Type = PinType.Place
                };
        }

        #region IProvideCustomStyle

        /// <summary>
        /// The new modifier hides same-named base members, so code reading these through a
        /// CalteviaContentPage reference sees the base values instead.
        /// </summary>
        public new bool ShowNavigationIcon => false;

        public new bool HasOverridenBackground => true;

        public new Color OverridenBackground => CalteviaMobileTheme.TabControlBackground;

        public Color? ToolBarOverflowMenuColor => null;

        #endregion
    }
}
