/*
 * Kinds of stored file or link, from office documents to media, archives, URLs and remote
 * integrations; Undefined is 0.
 */
namespace Caltevia.Manager.Model.RestModel.DHP
{
    public enum DHPFileTypeRm
    {
        Undefined = 0,
        Doc = 1,
        Xls = 2,
        Ppt = 3,
        Pdf = 4,
        Txt = 5,
        Html = 6,
        Dwg = 7,
        Video = 8,
        Image = 9,
        Audio = 10,
        Zip = 11,
        Url = 12,
        RemoteFileIntegration = 13,
        Dat = 14
    }
}
