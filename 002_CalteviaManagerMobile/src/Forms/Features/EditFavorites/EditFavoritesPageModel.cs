/*
 * Lets the user choose favourite facilities and buildings. Customers are loaded as the root rows
 * when the page appears. A tap loads a row's children once, keeps them on the row, and inserts
 * them into the flat Items list right after it; closing the row removes them, together with
 * everything opened below them. Ticking a row stores or removes the favourite through the
 * repository, then updates the row, its facility's count of favourite buildings, and the page
 * below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
    /// <summary>
    /// Customers, their portfolios' facilities and the facilities' buildings as one flat list that
    /// opens level by level; ticking an object makes it a favourite of its portfolio.
    /// </summary>
    public class EditFavoritesPageModel : ApplicationPageModel
    {
        /// <summary>
        /// Set on each appearance from the network state.
        /// </summary>
        private bool isOfflineMode;

        public EditFavoritesPageModel(LocalRepository repo) : base(repo)
        {
        }

        /// <summary>
        /// Rows in display order; a row's children sit directly after it while it is open.
        /// </summary>
        public BindableCollection<FavoriteItemVM> Items { get; } = new BindableCollection<FavoriteItemVM>();

        public bool IsOfflineMode
        {
            get => isOfflineMode;
            set { isOfflineMode = value; RaisePropertyChanged(nameof(IsOfflineMode)); }
        }

        /// <summary>
        /// A tap on a row does the same as its toggle.
        /// </summary>
        public ICommand ItemTappedCommand => ItemToggledCommand;

        public ICommand ItemToggledCommand => new GMAsyncCommand<FavoriteItemVM>(Toggle);

        /// <summary>
        /// The command cannot run for a row whose favourite change is still being sent.
        /// </summary>
        public ICommand FavoriteToggledCommand => new GMAsyncCommand<FavoriteItemVM>(ToggleFavorite, item => !item.IsExecutingOperation);

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            UsageLogging.LogEditFavorite(CurrentPage);

            IsOfflineMode = !Connectivity.NetworkAccess.IsConnected();
            // Offline, or with data that is not dirty, the list keeps what it shows.
            if (IsOfflineMode || !IsDataDirty)
                return;
            // The dirty bit is reset before loading.
            ResetDataDirtyBit();

            using (BusyBlock())
            {
                var customers = await repo.GetCustomers();
                // Clearing first drops any open lower levels along with the old customers.
                Items.Clear();
                Items.AddRange(customers.Select(c => new FavoriteItemVM { Type = FavEditItemTypeEnum.Database, Title = c.CustomerName, CustomerId = c.CustomerGuid, HasChildren = true, IsRootLevelItem = true }));
            }
        }

        /// <summary>
        /// Opens an item below itself, loading its children the first time, or closes it with
        /// everything opened below it.
        /// </summary>
        private async Task Toggle(FavoriteItemVM item)
        {
            // A row that cannot open, or is still loading, ignores the tap, so its children never
            // load twice at once.
            if (!item.IsExpandable || item.IsLoadingChildren)
                return;

            if (item.IsExpanded)
            {
                Collapse(item);
                return;
            }

            // Children stay on the row once loaded, so null means they were never loaded.
            if (item.Children == null)
            {
                try
                {
                    item.IsLoadingChildren = true;
                    // A customer row loads its root objects as facilities; a facility row loads
                    // its buildings. If a load fails before Children is assigned, it stays null
                    // and the next tap tries again.
                    item.Children = item.Type == FavEditItemTypeEnum.Database
                        ? (await repo.GetRootCodedObjects(item.CustomerId)).Select(o => FromObject(o, item, true)).ToList()
                        : (await repo.GetBuildings(item.CustomerId, item.PortfolioId, item.ObjectId)).Select(o => FromObject(o, item, false)).ToList();
                    // A customer without portfolios offers its facilities as they are.
                    if (item.Type == FavEditItemTypeEnum.Database && !item.Children.Any())
                        item.Children = (await repo.GetFacilities(item.CustomerId)).Data.Select(o => FromObject(o, item, true)).ToList();
                }
                finally
                {
                    // Clears the loading flag even when the load fails.
                    item.IsLoadingChildren = false;
                }
            }

            var index = Items.IndexOf(item);
            // Inserts the children in order after the parent: a parent at index 3 with two
            // children puts them at 4 and 5.
            item.Children.ForEach(child => Items.Insert(++index, child));
            item.IsExpanded = true;
        }

        private void Collapse(FavoriteItemVM item)
        {
            // Expanded descendants close first, so their rows leave Items too.
            foreach (var child in item.Children.Where(c => c.IsExpanded))
                Collapse(child);
            item.Children.ForEach(child => Items.Remove(child));
            item.IsExpanded = false;
        }

        private async Task ToggleFavorite(FavoriteItemVM item)
        {
            try
            {
                item.IsExecutingOperation = true;
                if (item.IsIncluded)
                    await repo.RemoveFavorite(item.CustomerId, item.PortfolioId, item.ObjectId);
                else
                    await repo.SetFavorite(item.CustomerId, item.PortfolioId, item.ObjectId);

                // The row's state flips only after the repository call succeeds.
                item.IsIncluded = !item.IsIncluded;
                // A building's facility counts its favourite buildings, so a count of 2 becomes 3
                // on ticking one.
                if (item.Parent?.Type == FavEditItemTypeEnum.Facility)
                    item.Parent.FavoriteChildrenCount += item.IsIncluded ? 1 : -1;
                // The favourites list below this page loads again when it shows next.
                QueueRefreshFromPreviousPage();
            }
            finally
            {
                item.IsExecutingOperation = false;
            }
        }

        /// <summary>
        /// Facilities take their portfolio from the object; buildings take it from their parent
        /// facility and never have children.
        /// </summary>
        private static FavoriteItemVM FromObject(CodedObjectWithFavoriteInfo o, FavoriteItemVM parent, bool isFacility) => new FavoriteItemVM
        {
            Type = isFacility ? FavEditItemTypeEnum.Facility : FavEditItemTypeEnum.Building,
            Title = o.CombinedName ?? o.Name,
            CustomerId = parent.CustomerId,
            PortfolioId = isFacility ? o.PortfolioId : parent.PortfolioId,
            ObjectId = o.ObjectId,
            Parent = parent,
            HasChildren = isFacility && o.HasChildren,
            IsIncluded = o.IsFavorite,
            FavoriteChildrenCount = o.FavoritedChildBuildingCount,
            IsRootLevelItem = isFacility
        };
    }

    /// <summary>
    /// One row of the favourites list.
    /// </summary>
    public class FavoriteItemVM : NotifyPropertyChangedVM
    {
        private bool isExpanded, isLoadingChildren, isIncluded, isExecutingOperation;
        private long favoriteChildrenCount;

        public FavEditItemTypeEnum Type { get; set; }
        public string Title { get; set; }
        public Guid CustomerId { get; set; }
        public long PortfolioId { get; set; }
        public long ObjectId { get; set; }
        public FavoriteItemVM Parent { get; set; }
        public List<FavoriteItemVM> Children { get; set; }
        public bool HasChildren { get; set; }
        public bool IsRootLevelItem { get; set; }
        public bool IsFacility => Type == FavEditItemTypeEnum.Facility;
        public bool IsBuilding => Type == FavEditItemTypeEnum.Building;
        public bool IsExpandable => HasChildren;
        public bool IsSearchActive => false;

        public bool IsExpanded
        {
            get => isExpanded;
            set { isExpanded = value; RaisePropertyChanged(nameof(IsExpanded)); }
        }

        public bool IsLoadingChildren
        {
            get => isLoadingChildren;
            set { isLoadingChildren = value; RaisePropertyChanged(nameof(IsLoadingChildren)); }
        }

        public bool IsIncluded
        {
            get => isIncluded;
            set { isIncluded = value; RaisePropertyChanged(nameof(IsIncluded)); }
        }

        public bool IsExecutingOperation
        {
            get => isExecutingOperation;
            set { isExecutingOperation = value; RaisePropertyChanged(nameof(IsExecutingOperation)); }
        }

        public long FavoriteChildrenCount
        {
            get => favoriteChildrenCount;
            set
            {
                favoriteChildrenCount = value;
                RaisePropertyChanged(nameof(FavoriteChildrenCount));
                // HasFavoriteChildren derives from the count, so its change is raised as well.
                RaisePropertyChanged(nameof(HasFavoriteChildren));
            }
        }

        public bool HasFavoriteChildren => FavoriteChildrenCount > 0;
    }
}
