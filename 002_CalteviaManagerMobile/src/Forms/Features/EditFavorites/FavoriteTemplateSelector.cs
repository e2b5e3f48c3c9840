using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
    /// <summary>
    /// Customer rows get the database template, facility and building rows the coded-object one.
    /// </summary>
    public class FavoriteTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DatabaseTemplate { get; set; }
        public DataTemplate CodedObjectTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
            (item as FavoriteItemVM)?.Type == FavEditItemTypeEnum.Database ? DatabaseTemplate : CodedObjectTemplate;
    }
}
