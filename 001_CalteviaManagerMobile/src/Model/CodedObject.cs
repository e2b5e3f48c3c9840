/*
 * Node in a customer's tree of coded objects, with optional coordinates and child objects. Both
 * parent links are JsonIgnore, so they are not serialized; Portfolio.FindCodedObject fills
 * ParentPortfolio when it finds a node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{Type}: {Name}({ObjectId}) - {CustomerId}")]
    public class CodedObject
    {
        public long ObjectId { get; set; }
        public Guid CustomerId { get; set; }

        public string Name { get; set; }
        public CodedObjectTypes Type { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }

        public IList<CodedObject> ChildObjects { get; set; }

        [JsonIgnore] public Portfolio ParentPortfolio { get; set; }
        [JsonIgnore] public CodedObject ParentCodedObject { get; set; }
    }
}
