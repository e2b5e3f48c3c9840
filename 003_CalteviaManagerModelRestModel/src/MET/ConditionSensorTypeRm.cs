namespace Caltevia.Manager.Model.RestModel.MET
{
    /// <summary>
    /// Values must match those from un_MET.SENSOR_TYPE
    /// </summary>
    public enum ConditionSensorTypeRm
    {
        /// <summary>
        /// Zero means unset; the other numbers must stay aligned with stored sensor types.
        /// </summary>
        NotSet = 0,
        Carbondioxide = 1,
        Temperature = 2,
        Humidity = 3,
        Carbonmonoxide = 4,
        Voc = 5,
        Pressuredifference = 6
    }
}
