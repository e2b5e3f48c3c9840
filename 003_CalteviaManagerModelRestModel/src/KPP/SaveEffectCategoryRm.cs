/*
 * Savings effect categories numbered from 1, so default zero is unnamed.
 */
namespace Caltevia.Manager.Model.RestModel.KPP
{
    public enum SaveEffectCategoryRm
    {
        Energy = 1,
        Power = 2,
        Maintenance = 3
    }
}
