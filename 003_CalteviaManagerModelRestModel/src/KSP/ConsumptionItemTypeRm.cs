/*
 * Kinds of consumption item numbered 1 to 7, plus weather-corrected heating set apart at 300; zero
 * is unnamed.
 */
namespace Caltevia.Manager.Model.RestModel.KSP
{
    public enum ConsumptionItemTypeRm
    {
        Heating = 1,
        Electricity = 2,
        ElectricityReactive = 3,
        Water = 4,
        DistrictHeatingWater = 5,
        DomesticHotWater = 6,
        Cooling = 7,
        HeatingWeatherCorrected = 300
    }
}
