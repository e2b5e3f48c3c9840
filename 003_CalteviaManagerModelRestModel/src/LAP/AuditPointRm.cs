namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// An audit point as answered, with the answer, note and picture count.
    /// </summary>
    public class AuditPointRm
    {
        /// <summary>
        /// Measurement.Dyn_id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Measurement.Code (short name)
        /// </summary>
        public string Code { get; set; }
        
        /// <summary>
        /// Measurement.Name (long name)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Measurement.User_field_2&1
        /// false is used when the measurement should not be executed uston site (eg. remote monitoring)
        /// </summary>
        public bool IsAtObject { get; set; }

        /// <summary>
        /// Measurement.User_field_3
        /// </summary>
        public bool HasSeriousDeficiency { get; set; }

        /// <summary>
        /// AuditPointData.Answer_id
        /// </summary>
        public long? AnswerId { get; set; }

        /// <summary>
        /// AuditPointData.Note_txt
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// AuditPointData.images_num
        /// </summary>
        public int PictureCount { get; set; }
    }
}
