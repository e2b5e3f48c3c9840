/*
 * Searches coded objects across the favourite portfolios by name: setting SearchTerm rebuilds
 * SearchResults from the favourites loaded at Init, and choosing a result replaces this page with
 * that object's task page.
 */
using Caltevia.Manager.Mobile.Core;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Model = Caltevia.Manager.Mobile.Model;
using FreshMvvm;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public class SearchPageModel : ViewModels.ApplicationPageModel
    {
        public Controls.BindableCollection<CodedObjectVM> SearchResults { get; } = new Controls.BindableCollection<CodedObjectVM>();

        public string SearchTerm
        {
			get { return searchTerm; }
            set
            {
                this.searchTerm = value;

                // Results are cleared first, so until the favourites arrive the list stays empty
                // and LoadCodedObjects reapplies the term afterwards.
                SearchResults.Clear();
                if (this.favorites == null)
                    return;
                foreach (var p in this.favorites.Portfolios)
                {
                    // Each coded object is stamped with its portfolio's CustomerId, since the
                    // result view models below are built from the object alone.
                    foreach (var c in p.CodedObjects)
                    {
                        c.CustomerId = p.CustomerId;
                    }
                }

                SearchResults.AddRange(
                    this.favorites.Portfolios
                        .SelectMany(p => p.CodedObjects)
                        .Where(o => o.Name.IndexOf(searchTerm, System.StringComparison.CurrentCultureIgnoreCase) != -1)
                        .Select(o => new CodedObjectVM { Id = o.ObjectId, CustomerId = o.CustomerId, Name = o.Name })
                );
            }
        }

        public CodedObjectVM SelectedObject
        {
			get { return selectedObject; }
            set
            {
                // Navigation happens only when the selection changes, so assigning the same object
                // again does nothing.
                if (this.selectedObject != value)
                {
                    this.selectedObject = value;
                    NavigateTo(this.selectedObject);
                }
            }
        }

        async void NavigateTo(CodedObjectVM o)
        {
            // This page is popped without animation before the push, so the search page is not
            // left on the stack beneath the task page.
            await CoreMethods.PopPageModel(modal: false, animate: false);

            await CoreMethods.PushPageModel<CodedObject.CodedObjectTasksPageModel>(selectedObject);
        }

        public SearchPageModel(LocalRepository repo) : base(repo)
        {
        }

        Model.FavoritePortfolios favorites;
        string searchTerm;
        CodedObjectVM selectedObject;

        public override void Init(object initData)
        {
            base.Init(initData);
            LoadCodedObjects();
        }

        async void LoadCodedObjects()
        {
            using (BusyBlock())
            {
                favorites = await repo.GetFavoritePortfolios(false);
            }
            // A term typed while the favourites were loading is searched now.
            if (searchTerm != null)
                SearchTerm = searchTerm;
        }
    }
}
