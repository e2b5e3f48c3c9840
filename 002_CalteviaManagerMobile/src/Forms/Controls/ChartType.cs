/*
 * Enumerates chart kinds: a default one plus KPP and PJP.
 */
namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public enum ChartType
    {
        Default,
        KPP,
        PJP
    }
}
