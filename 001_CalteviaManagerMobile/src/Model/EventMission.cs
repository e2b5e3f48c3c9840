/*
 * Names an object, mission and package for an event, with the link id and a cleared flag.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class EventMission
    {
        public string ObjectName { get; set; }
        public long LinkEventAndCodedObjectId { get; set; }
        public string MissionName { get; set; }
        public string PackageName { get; set; }
        public bool IsCleared { get; set; }
    }
}
