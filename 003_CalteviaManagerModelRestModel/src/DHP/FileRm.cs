/*
 * Empty REST model class; it declares no properties and carries no data.
 */
namespace Caltevia.Manager.Model.RestModel.DHP
{
    public class FileRm
    {
    }
}
