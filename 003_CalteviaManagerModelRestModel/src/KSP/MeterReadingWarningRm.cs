namespace Caltevia.Manager.Model.RestModel.KSP
{
    /// <summary>
    /// We can have multiple warnings at once
    /// 
    /// None:               No unaccepted constraints
    /// Previuous:          NewReading.Timestamp is earlier or equal than than in LatestReading.Timestamp
    /// Next:               NewReading.Timestamp is later than in NextReading.Timestamp
    /// PreviousAndNext:    NewReading.Timestamp is earlier than LatestReading.Timestamp and later than NextReading.Timestamp
    /// DateOverwrite:      Overwrite of date is requested
    /// AlarmThreshold:     The counter limit of counter type is exceeded.
    /// </summary>
    public enum MeterReadingWarningRm
    {
        /// <summary>
        /// Implicit numbering: None is 0 through AlarmThreshold at 5. Reordering members changes
        /// sent values. Values are sequential, not flags, so combining them with bitwise OR does
        /// not give a distinct warning.
        /// </summary>
        None,
        Previous,
        Next,
        PreviousAndNext,
        DateOverwrite,
        AlarmThreshold
    }
}
