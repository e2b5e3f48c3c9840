/*
 * Statistics of one sensor type for one period and date: measured max, min and average, stability,
 * outside temperature, area, calculation coverage and target bounds.
 */
using System;
using Caltevia.Manager.Model.RestModel.MET;

namespace Caltevia.Manager.Model.RestModel.MET
{
    public class ConditionStatisticsRm
    {
        public ConditionSensorTypeRm ConditionSensorType { get; set; }
        public StatisticPeriodRm StatisticPeriod { get; set; }
        public DateTime MeasurementDate { get; set; }
        public double MaxMeasurement { get; set; }
        public double MinMeasurement { get; set; }
        public double AverageMeasurement { get; set; }
        public double Stability { get; set; }
        public double OutsideTemperature { get; set; }
        public double Area { get; set; }
        public double CalculationCoverage { get; set; }
        public double MaxTarget { get; set; }
        public double MinTarget { get; set; }
        /// <summary>
        /// The only nullable value here, so it can be missing while the others are set.
        /// </summary>
        public double? IndoorConditions { get; set; } 
    }
}
