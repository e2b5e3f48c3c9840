/*
 * Records which kinds of data changed for one object id; a set is used, so repeated types collapse
 * into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caltevia.Manager.Mobile.Extensions;

namespace Caltevia.Manager.Mobile.Services
{
    public class UpdateInfo
    {
        public long CodedObjectId { get; private set; }

        public ISet<UpdateDataType> UpdatedTypes { get; private set; } = new HashSet<UpdateDataType>();

        public UpdateInfo(long codedObjectId)
        {
            this.CodedObjectId = codedObjectId;
        }

        public UpdateInfo(long codedObjectId, UpdateDataType type)
        {
            this.CodedObjectId = codedObjectId;
            this.UpdatedTypes.Add(type);
        }

        public bool HasAny(params UpdateDataType[] updateDataTypes)
        {
            // A null array gives false; an empty array also gives false, since no type can match.
            if (updateDataTypes == null)
            {
                return false;
            }
            return UpdatedTypes.Any(x => updateDataTypes.Contains(x));
        }

        public void Merge(UpdateInfo other)
        {
            // A record for a different id is ignored without error, so a merge only widens the
            // type set of the same object.
            if (CodedObjectId != other.CodedObjectId)
            {
                return;
            }
            // Because the target is a set, duplicates are harmless: merging {A} into {A,B} leaves
            // {A,B}.
            other.UpdatedTypes.ForEach(x => UpdatedTypes.Add(x));
        }
    }
}
