/*
 * Enumerates the kinds of favourites edit item: database, facility and building.
 */
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
    public enum FavEditItemTypeEnum
    {
        Database,
        Facility,
        Building
    }
}
