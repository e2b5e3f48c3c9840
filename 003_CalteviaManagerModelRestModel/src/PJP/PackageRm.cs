/*
 * Package of missions within a group, with an optional reference id, an identification string, a
 * name and a title.
 */
namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class PackageRm
    {
        public long Id { get; set; }

        public long? ReferenceId { get; set; }

        public long GroupId { get; set; }
        
        public string Identification { get; set; }
        
        public string Name { get; set; }

        public string Title { get; set; }

    }
}
