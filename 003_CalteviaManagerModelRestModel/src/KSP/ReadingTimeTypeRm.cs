/*
 * Implicitly numbered 0, 1, 2, so None is the default value.
 */
namespace Caltevia.Manager.Model.RestModel.KSP
{
    public enum ReadingTimeTypeRm
    {
        None,
        Day,
        Night
    }
}
