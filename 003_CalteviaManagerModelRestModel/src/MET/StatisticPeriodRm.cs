namespace Caltevia.Manager.Model.RestModel.MET
{
    /// <summary>
    /// Time period for condition's statistic calculation
    /// </summary>
    public enum StatisticPeriodRm
    {
        /// <summary>
        /// Day is 0, so an unset field reads as Day.
        /// </summary>
        Day = 0,
        Month = 1,
        Year = 2
    }
}
