/*
 * Holds a description text and its identification string.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class MissionDescription
    {
        public string Description { get; set; }
        public string Identification { get; set; }
    }
}
