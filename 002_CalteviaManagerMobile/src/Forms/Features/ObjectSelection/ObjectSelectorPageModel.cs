/*
 * Builds the bindable list of portfolio sections for object selection. LoadCodedObjects fetches
 * favourite portfolios from the repository and the most-recently-used record from the object
 * cache, then clears Portfolios. It puts an MRU section first when that record has entries, then
 * adds one section per portfolio holding its coded objects and their children, sorted by name.
 * Open service request counts load per portfolio, either awaited or in the background. Each
 * completion copies that portfolio's values onto matching entries of the shared mruPortfolio
 * field, and MRU entries whose ids occur in no loaded portfolio are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public class ObjectSelectorPageModel : ApplicationPageModel
    {
        private readonly ObjectCache cache;
        /// <summary>
        /// MRU section of the latest load, or null when the cached list was empty. Count
        /// continuations read it when they run, so they see whichever load set it last.
        /// </summary>
        private PortfolioVM mruPortfolio;

        public ObjectSelectorPageModel(LocalRepository repo, ObjectCache cache)
            : base(repo)
        {
            this.cache = cache;
        }

        public BindableCollection<HierarchicalSectionVM> Portfolios { get; } = new BindableCollection<HierarchicalSectionVM>();

        /// <summary>
        /// A new action sheet command with Settings and Edit Favorites entries is built on every
        /// read.
        /// </summary>
        public ICommand ShowMenuActionsheet
        {
            get
            {
                return new CommandMenuCommand(R("ObjectSelectorView_Menu_Title"), R("ObjectSelectorView_Menu_Cancel"),
                    new CommandMenuCommandItem(R("PageNames_Settings"), NavigateToSettings),
                    new CommandMenuCommandItem(R("PageNames_EditFavorites"), NavigateToEditFavorites)
                    );
            }
        }

        protected async Task LoadCodedObjects(bool refresh = false, bool awaitServiceRequestCounts = false)
        {
            using(BusyBlock())
            {
                // refresh is handed to GetData as the force flag, and the lambda passes it on to
                // GetFavoritePortfolios.
                var data = await GetData(force => repo.GetFavoritePortfolios(force), "ObjectSelectorPageModel_CouldNotRefresh", "ObjectSelectorPageModel_NoDataAvailable", refresh);
                // Read before the list is cleared, so that the clear and the refill run without a
                // break and two overlapping loads do not both fill the list.
                var mru = await GetMostRecentlyUsedLists();

                Portfolios.Clear();

                if (data == null)
                {
                    // Returning here leaves the list empty and skips ResetDataDirtyBit, so the
                    // data stays marked dirty, and mruPortfolio keeps its previous value.
                    return;
                }

                // Builds the most-recently-viewed section and keeps it in the field, so the MRU
                // check below and the count updates can use it.
                mruPortfolio = PopulateMruList(mru);

                var portfolios = new List<PortfolioVM>();

                if (data != null)
                {
                    if (data.Portfolios?.Count > 0)
                    {
                        // Sorting by customer and then by name keeps each customer's portfolios
                        // together, e.g. customer A's P1 and P2 come before customer B's P3.
                        data.Portfolios = data.Portfolios.OrderBy(p => p.CustomerName).ThenBy(p => p.Name).ToList();

                        var customerToPortfolios = new Dictionary<Guid, List<Model.Portfolio>>();

                        // Groups portfolios by CustomerId only so they can be counted per
                        // customer.
                        data.Portfolios.ForEach(x =>
                        {
                            List<Model.Portfolio> l = null;

                            if (customerToPortfolios.ContainsKey(x.CustomerId))
                            {
                                l = customerToPortfolios[x.CustomerId];
                            }
                            else
                            {
                                l = new List<Model.Portfolio>();
                                customerToPortfolios.Add(x.CustomerId, l);
                            }

                            l.Add(x);
                        });

                        foreach (var item in data.Portfolios)
                        {
                            var shouldShowCustomerName = false;

                            if (customerToPortfolios.ContainsKey(item.CustomerId))
                            {
                                // The customer name is shown only when that customer has more than
                                // one favourite portfolio: in the example above P1 and P2 show it
                                // and P3 does not.
                                shouldShowCustomerName = customerToPortfolios[item.CustomerId].Count > 1;
                            }

                            var pvm = PortfolioVM.FromPortfolio(item, shouldShowCustomerName);
                            pvm.CoreMethods = CoreMethods;
                            pvm.Items.AddRange(
                                item.CodedObjects
                                    .OrderBy(co => co.Name)
                                    .Select(
                                        portfolioChild =>
                                        {
                                            // Each top-level coded object gets its direct
                                            // ChildObjects as items, also sorted by name.
                                            CodedObjectVM result = CodedObjectVM.FromCodedObject(portfolioChild, pvm);


                                            if (portfolioChild.ChildObjects?.Count > 0)
                                            {
                                                result.Items.AddRange(
                                                        portfolioChild.ChildObjects.OrderBy(co => co.Name)
                                                            .Select(
                                                                co => CodedObjectVM.FromCodedObject(co,
                                                                    pvm)));
                                            }

                                            return result;
                                        }).ToList());

                            // Awaiting loads the counts one portfolio after another before the
                            // list is filled. The else branch starts each load and moves on, so
                            // counts may arrive after the sections are displayed.
                            if (awaitServiceRequestCounts)
                            {
                                // ContinueWith runs UpdateMruPortfolioItems whether the count task
                                // succeeded or failed, copying this portfolio's values onto MRU
                                // entries.
                                await UpdateServiceRequestCounts(item, pvm, refresh).ContinueWith(t => UpdateMruPortfolioItems(pvm));
                            }
                            else
                            {
                                UpdateServiceRequestCounts(item, pvm, refresh).ContinueWith(t => UpdateMruPortfolioItems(pvm));
                            }

                            portfolios.Add(pvm);
                        }

                        if (mruPortfolio != null)
                        {
                            // Runs after every portfolio is built, so an MRU entry is kept if its
                            // id appears in any favourite portfolio.
                            VerifyMruItems(mruPortfolio, portfolios);
                        }

                        // PopulateMruList has already added the MRU section right after the clear,
                        // so it stays first and these sections follow in sorted order.
                        Portfolios.AddRange(portfolios);

                        // The cast holds because this method adds only PortfolioVM instances to
                        // Portfolios.
                        var firstNormalPortfolio = Portfolios.FirstOrDefault(p => ((PortfolioVM) p).PortfolioType != PortfolioType.MostRecentlyUsedObjects);
                        if (firstNormalPortfolio != null)
                        {
                            firstNormalPortfolio.IsOpen = true;
                        }
                    }
                }

                ResetDataDirtyBit();
            }
        }

        private void VerifyMruItems(PortfolioVM mruPortfolio, List<PortfolioVM> portfolios)
        {
            // mruItems is a separate list, so removing from mruPortfolio.Items inside the loop
            // does not disturb the enumeration. It covers the top-level entries and their
            // children.
            List<CodedObjectVM> mruItems = new List<CodedObjectVM>(mruPortfolio.FacilitiesAndBuildings.Concat(mruPortfolio.FacilitiesAndBuildings.SelectMany(i => i.Children)));
            // Ids of every coded object that GetAllChildCodedObjects returns across the loaded
            // portfolios.
            HashSet<long> allPortfoliosItemIds = new HashSet<long>(portfolios.SelectMany(p => p.GetAllChildCodedObjects()).Select(covm => covm.Id));

            foreach (var mruItem in mruItems)
            {
                // if item not in list, remove it
                if (allPortfoliosItemIds.Contains(mruItem.Id) == false)
                {
                    mruPortfolio.Items.Remove(mruItem);
                }
            }
        }

        private async Task UpdateServiceRequestCounts(Model.Portfolio item, PortfolioVM pvm, bool forceRefresh)
        {
            Model.PortfolioServiceRequestCounts counts;
            // Portfolios without the ServiceRequests process make no repository call and get an
            // empty count map, so each of their objects gets a count of 0.
            if (item.AllowedProcesses.Contains(Model.Process.ServiceRequests))
            {
                counts = await repo.GetOpenServiceRequestCount(item.PortfolioId, item.CustomerId, forceRefresh);
            }
            else
            {
                counts = new Model.PortfolioServiceRequestCounts() { CountForObjects = new Dictionary<long, int>() };
            }

            pvm.OpenServiceRequestCount = counts.CountForPortfolio;


            foreach (var co in pvm.GetAllChildCodedObjects())
            {
                var objCount = 0;
                // TryGetValue leaves objCount at 0 for objects that are absent from the map.
                counts.CountForObjects.TryGetValue(co.Id, out objCount);
                co.OpenServiceRequestCount = objCount;
            }
        }

        public async Task<MostRecentlyUsed> GetMostRecentlyUsedLists()
        {
            // Returns the cached MRU record under its key, or a new empty one from the factory
            // when the cache has none.
            MostRecentlyUsed mru = await cache.GetOrCreateObject(cache.CreateKeyForMostRecentlyUsed(), () => new MostRecentlyUsed());

            return mru;
        }

        private PortfolioVM PopulateMruList(MostRecentlyUsed mru)
        {
            // A null record, a null list or zero entries give no MRU section and clear the field
            // through the null return.
            if (mru?.RecentCodedObjects?.Count > 0)
            {
                // Id -1 and an empty customer id set this section apart from real portfolios, and
                // its PortfolioType keeps it out of the first-open check.
                mruPortfolio = new PortfolioVM(PortfolioType.MostRecentlyUsedObjects) { Name = R("ObjectSelectorView_MostRecentlyViewed"), Id = -1, CustomerId = Guid.Empty };

                // Entries are added in reverse of their stored order, so the last stored entry is
                // listed first.
                mruPortfolio.Items.AddRange(mru.RecentCodedObjects.Reverse());

                Portfolios.Add(mruPortfolio);

                return mruPortfolio;
            }

            return null;
        }

        private void UpdateMruPortfolioItems(PortfolioVM loadedPortfolio)
        {
            // Flattens the loaded portfolio to its top-level objects and their direct children;
            // Union also drops duplicates.
            List<CodedObjectVM> objects = loadedPortfolio.Items.Cast<CodedObjectVM>().ToList();

            IEnumerable<CodedObjectVM> allItems = objects.Union(objects.SelectMany(itm => itm.Children));

            // MRU entries with no match in this portfolio are left unchanged and may be updated by
            // another portfolio's continuation.
            mruPortfolio?.Items?.ForEach(m =>
            {
                CodedObjectVM covm = m as CodedObjectVM;

                CodedObjectVM vm = allItems.FirstOrDefault(x => x.Id == covm.Id);

                if (vm != null)
                {
                    covm.MeterReadingLate = vm.MeterReadingLate;
                    covm.MeterReadingNeeded = vm.MeterReadingNeeded;
                    covm.OpenServiceRequestCount = vm.OpenServiceRequestCount;
                    covm.UpdateAllowedProcesses(loadedPortfolio);
                }
            });
        }

        private async Task UpdateMeterReadings(Model.Portfolio item, PortfolioVM pvm)
        {
            var dates = await repo.GetOldestMeterReadingDatesInHierarchy(item.PortfolioId, item.CustomerId);

            // Readings are compared against the start of the current month in UTC.
            var startOfMonth = DateTime.UtcNow.StartOfMonth();

            foreach (var co in pvm.GetAllChildCodedObjects())
            {
                DateTime oldest;
                if (dates.TryGetValue(co.Id, out oldest))
                {
                    // Example: if the oldest reading is from last month, the object is marked
                    // needed on day 3 and late on day 10. A reading from this month changes
                    // neither flag.
                    if (oldest < startOfMonth)
                    {
                        if (DateTime.UtcNow.Day >= 5)
                        {
                            co.MeterReadingLate = true;
                        }
                        else
                        {
                            co.MeterReadingNeeded = true;
                        }
                    }
                }
                else
                {
                    // Objects with no date in the result have both flags cleared.
                    co.MeterReadingNeeded = false;
                    co.MeterReadingLate = false;
                }
            }
        }
    }
}
