/*
 * Identity key for an operation, built from its type, customer, data ids and an optional suffix.
 * Equals and GetHashCode both work on the ToString text, so two ids are equal exactly when their
 * strings match.
 */
using Newtonsoft.Json;
using System;

namespace Caltevia.Manager.Mobile.OperationsNew
{
    public class OperationId
    {
        public Guid CustomerId { get; set; }
        public Type OperationType { get; set; }
        public long[] DataIds { get; set; }
        public string Suffix { get; set; }

        public OperationId(Type operationType, Guid customerGuid, params long[] dataIds)
        {
            CustomerId = customerGuid;
            OperationType = operationType;
            DataIds = dataIds;
        }

        /// <summary>
        /// Changes this instance and returns it, so the suffix can be chained onto the constructor
        /// call.
        /// </summary>
        public OperationId WithSuffix(string suffix)
        {
            Suffix = suffix;
            return this;
        }

        public override string ToString()
        {
            // Type ids 5 and 7 with no suffix give "Namespace.Type-<guid>-5-7", and suffix "a"
            // appends "-a". A null or empty suffix is left out.
            if (String.IsNullOrEmpty(Suffix))
                return $"{OperationType}-{CustomerId}-{String.Join("-", DataIds)}";
            else
                return $"{OperationType}-{CustomerId}-{String.Join("-", DataIds)}-{Suffix}";
        }

        public override bool Equals(object obj)
        {
            var objId = obj as OperationId;
            if (objId == null)
                return false;

            // Only the text is compared, so ids [5] with suffix "7" equal ids [5, 7] with no
            // suffix.
            return ToString() == objId.ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
