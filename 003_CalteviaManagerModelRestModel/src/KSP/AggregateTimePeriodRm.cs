namespace Caltevia.Manager.Model.RestModel.KSP 
{
    /// <summary>
    /// Time period for component level consumption report, energy performance ratio report and daily profile report.
    /// </summary>
    public enum AggregateTimePeriodRm
    {
        /// <summary>
        /// Only Month (2) and Hour (4) are defined; other numbers are gaps.
        /// </summary>
        Month = 2,
        Hour = 4
    }
}
