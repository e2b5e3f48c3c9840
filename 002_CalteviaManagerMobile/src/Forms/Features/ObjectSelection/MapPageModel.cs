/*
 * Drives the map page of object selection: Init starts loading coded objects through the base
 * class, and each time the view appears it logs map usage and then publishes the result of a
 * location-permission request. The request sits in a lazy task, so the prompt runs at most once
 * per page model and later appearances await the same finished task.
 */
using Caltevia.Manager.Mobile.Core;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.Portfolio;
using Caltevia.Manager.Mobile.Model;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public class MapPageModel : ObjectSelectorPageModel
    {
        public MapPageModel(Mobile.Services.LocalRepository repo, ObjectCache cache) : base(repo, cache)
        {
            // Lazy puts off the prompt until the first appearance rather than construction, and
            // keeps the task so repeated appearances don't ask again.
            locationPermissionTask = new System.Lazy<Task<bool>>(async () => await this.AskLocationPermission());
        }

        public ICommand ShowMenuActionsheet
        {
            get
            {
                // A new command with two menu entries is built on every read of this property.
                return new Controls.CommandMenuCommand(R("ObjectSelectorView_Menu_Title"), R("ObjectSelectorView_Menu_Cancel"), new[]
                {
                    new Controls.CommandMenuCommandItem(R("PageNames_Settings"), command: NavigateToSettings),
                    new Controls.CommandMenuCommandItem(R("PageNames_EditFavorites"), command: NavigateToEditFavorites),
                });
            }
        }

        readonly System.Lazy<Task<bool>> locationPermissionTask;

        /// <summary>
        /// Null until the permission result is first assigned; the getter reports that state as
        /// false.
        /// </summary>
        bool? locationPermission;

        public override async void Init(object initData)
        {
            base.Init(initData);
            await LoadCodedObjects(false, true);
        }

        protected override async Task ViewIsAppearingAsync(object sender, System.EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            UsageLogging.LogMap(CurrentPage);
            LocationPermission = await locationPermissionTask.Value;
        }

        public bool LocationPermission
        {
            get
            {
                return this.locationPermission.GetValueOrDefault();
            }
            set
            {
                if (value != this.locationPermission)
                {
                    this.locationPermission = value;
                    RaisePropertyChanged(nameof(LocationPermission));
                }
            }
        }
    }
}
