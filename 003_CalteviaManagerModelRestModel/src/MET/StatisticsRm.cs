/*
 * One statistics record for a date and period. Only Id, Date and Period always have a value; every
 * metric is nullable, so a record can carry just the figures that apply. Integer fields hold size,
 * usage, hour, speed, stability and efficiency figures, and Temperature is a double.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.MET
{
    public class StatisticsRm
    {
        public Int64 Id { get; set; }
        public DateTime Date { get; set; }
        public StatisticPeriodRm Period { get; set; }
        public int? Size { get; set; }
        public int? InUse { get; set; }
        public int? InUseHours { get; set; }
        public int? InUseFullSpeed { get; set; }
        public int? InUseHalfSpeed { get; set; }
        public int? InUseTotalHours { get; set; }
        public int? TargetFullSpeed { get; set; }
        public int? TargetHalfSpeed { get; set; }
        public int? TargetTotalHours { get; set; }
        public int? ExtraTimeHours { get; set; }
        public int? NightVentilationHours { get; set; }
        public int? Stability { get; set; }
        public int? EfficiencyTargetMin { get; set; }
        public int? EfficiencyMin { get; set; }
        public int? EfficiencyMax { get; set; }
        public int? EfficiencyAverage { get; set; }
        public int? EfficiencyStability { get; set; }
        public double? Temperature { get; set; }
        /// <summary>
        /// The NT and NPD groups are decimals laid out the same way: target min and max, then
        /// measured min, max, average and stability.
        /// </summary>
        public decimal? NTTargetMin { get; set; }
        public decimal? NTTargetMax { get; set; }
        public decimal? NTMin { get; set; }
        public decimal? NTMax { get; set; }
        public decimal? NTAverage { get; set; }
        public decimal? NTStability { get; set; }
        public decimal? NPDTargetMin { get; set; }
        public decimal? NPDTargetMax { get; set; }
        public decimal? NPDMin { get; set; }
        public decimal? NPDMax { get; set; }
        public decimal? NPDAverage { get; set; }
        public decimal? NPDStability { get; set; }
    }
}
