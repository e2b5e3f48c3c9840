/*
 * Collapses a sequence of update records into one entry per object id, merging the data types of
 * duplicate ids, and answers lookups by id.
 */
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Extensions;

namespace Caltevia.Manager.Mobile.Services
{
    public class DataUpdatedArgs
    {
        public IDictionary<long, UpdateInfo> DataUpdates { get; private set; } = new Dictionary<long, UpdateInfo>();

        public DataUpdatedArgs(IEnumerable<UpdateInfo> updateInfos)
        {
            // A null sequence leaves the dictionary empty. Each id gets a fresh UpdateInfo before
            // merging, so stored entries are separate objects from the inputs; two records for id
            // 5 with different types give one entry holding both types.
            updateInfos?.ForEach(updateInfo =>
            {
                if (!DataUpdates.ContainsKey(updateInfo.CodedObjectId))
                {
                    DataUpdates.Add(updateInfo.CodedObjectId, new UpdateInfo(updateInfo.CodedObjectId));
                }
                DataUpdates[updateInfo.CodedObjectId].Merge(updateInfo);
            });
        }

        public UpdateInfo GetCodedObjectUpdateInfo(long codedObjectId)
        {
            // An unknown id gives null, not an empty record.
            return DataUpdates.ContainsKey(codedObjectId)
                ? DataUpdates[codedObjectId]
                : null;
        }

        public bool HasUpdated(long codedObjectId, UpdateDataType updateType)
        {
            return DataUpdates.ContainsKey(codedObjectId)
                && DataUpdates[codedObjectId].HasAny(updateType);
        }
    }
}
