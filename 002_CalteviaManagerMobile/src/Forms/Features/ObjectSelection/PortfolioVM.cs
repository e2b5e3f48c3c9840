/*
 * View model for one portfolio section in the hierarchical object list, holding either a regular
 * portfolio, treated as favourites, or the most-recently-used list. The open/closed flags combine
 * the base IsOpen state with the portfolio type, and a handler attached in the constructor
 * re-raises them whenever IsOpen changes so bindings follow. Its items are coded objects that can
 * be walked two levels deep, and tapping a regular portfolio opens its task page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.Features.Portfolio;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public class PortfolioVM : Controls.HierarchicalSectionVM
    {
        public long Id { get; set; }

        public PortfolioType PortfolioType { get; set; }

        public bool IsOpenMruPortfolio => IsOpen && PortfolioType == PortfolioType.MostRecentlyUsedObjects;

        public bool IsClosedMruPortfolio => !IsOpen && PortfolioType == PortfolioType.MostRecentlyUsedObjects;

        public bool IsOpenFavoritePortfolio => IsOpen && IsFavoritePortfolio;

        public bool IsClosedFavoritePortfolio => !IsOpen && IsFavoritePortfolio;

        public bool IsFavoritePortfolio => PortfolioType == PortfolioType.Regular;

        public bool IsMruPortfolio => PortfolioType == PortfolioType.MostRecentlyUsedObjects;

        public string Name { get; set; }

        long openServiceRequestCount;
        public long OpenServiceRequestCount
        {
			get { return openServiceRequestCount; }
			set
			{
				// The old value is kept so HasOpenServiceRequests is raised only when the count
				// crosses zero: 0 to 3 raises both properties, 3 to 5 only the count, 5 to 0 both
				// again; the count itself is raised on every set.
				var old = openServiceRequestCount;
				openServiceRequestCount = value;
				RaisePropertyChanged(nameof(OpenServiceRequestCount));

				if (old == 0 && value != 0 || old != 0 && value == 0)
				{
					RaisePropertyChanged(nameof(HasOpenServiceRequests));
				}
			}
        }

        public bool HasOpenServiceRequests => OpenServiceRequestCount > 0L;

        public System.Guid CustomerId { get; set; }

        /// <summary>
        /// Cast is lazy, so an item that is not a CodedObjectVM only fails, with an
        /// InvalidCastException, when enumeration reaches it.
        /// </summary>
        public IEnumerable<CodedObjectVM> FacilitiesAndBuildings => Items.Cast<CodedObjectVM>();

        public bool ShowPortfolioName { get; set; } = true;

        public override Controls.BindableCollection<Controls.HierarchicalItemVM> Items { get; } = new Controls.BindableCollection<Controls.HierarchicalItemVM>();

        public PortfolioVM(PortfolioType type)
        {
            PortfolioType = type;
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// AllowedProcesses is copied into a new array, so later changes to the model's sequence
        /// don't reach this view model.
        /// </summary>
        public static PortfolioVM FromPortfolio(Model.Portfolio item, bool showPortfolioName)
        {
            return new PortfolioVM(PortfolioType.Regular)
            {
                Id = item.PortfolioId,
				Name = item.Name,
                ShowPortfolioName = showPortfolioName,
                CustomerId = item.CustomerId,
                CustomerName = item.CustomerName,
                AllowedProcesses = item.AllowedProcesses.ToArray()
            };
        }

        public static PortfolioVM FromPortfolio(Model.Portfolio item)
        {
            return FromPortfolio(item, true);
        }

        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IsOpen))
            {
                RaisePropertyChanged(nameof(IsClosedFavoritePortfolio));
                RaisePropertyChanged(nameof(IsOpenFavoritePortfolio));
                RaisePropertyChanged(nameof(IsOpenMruPortfolio));
                RaisePropertyChanged(nameof(IsClosedMruPortfolio));
            }
        }

        /// <summary>
        /// Yields each top-level object followed by its direct children, so deeper descendants are
        /// never returned; with items A (children A1, A2) and B the order is A, A1, A2, B.
        /// </summary>
        public System.Collections.Generic.IEnumerable<CodedObjectVM> GetAllChildCodedObjects()
        {
            foreach (var co in FacilitiesAndBuildings)
            {
                yield return co;
                foreach (var c in co.Children)
                    yield return c;
            }
        }

        public string CustomerName { get; set; }

        public Model.Process[] AllowedProcesses { get; internal set; }

        public override bool CanTap => PortfolioType != PortfolioType.MostRecentlyUsedObjects;

        public override Task Tapped()
        {
            // Matches CanTap: only regular portfolios open PortfolioTasksPageModel, passing this
            // view model as init data, while the MRU list falls back to the base behaviour.
            if (PortfolioType != PortfolioType.MostRecentlyUsedObjects)
                return CoreMethods.PushPageModel<PortfolioTasksPageModel>(this);
            else
                return base.Tapped();
        }
    }
}
