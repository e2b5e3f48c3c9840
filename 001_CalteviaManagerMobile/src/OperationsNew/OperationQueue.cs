/*
 * Holds a list of operation entries guarded by a lock on the list itself. The newest entry sits at
 * index 0 and dequeues take from the end, so entries leave oldest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.OperationsNew
{
    public class OperationQueue : IOperationQueue
    {
        private List<OperationEntry> _operations;

        public OperationQueue()
        {
            _operations = new List<OperationEntry>();
        }

        public OperationQueue(List<OperationEntry> initialOperations)
        {
            _operations = new List<OperationEntry>();
            _operations.AddRange(initialOperations);
        }

        public OperationEntry EnqueueOperation(IOperation operation)
        {
            lock (_operations)
            {
                // Remove duplicate pending operations
                foreach (var existingOperation in _operations.Where(x => x.State == OperationEntry.StateEnum.Pending).ToList())
                {
                    _operations.Remove(existingOperation);
                }

                var entry = new OperationEntry(operation);

                _operations.Insert(0, entry);

                return entry;
            }
        }

        public bool HasOperations()
        {
            lock (_operations)
            {
                return _operations.Count > 0;
            }
        }

        /// <summary>
        /// Takes the last, and so oldest, entry that matches the predicate, or returns null if none
        /// does.
        /// </summary>
        public OperationEntry DequeueOperation(Func<OperationEntry, bool> predicate)
        {
            lock (_operations)
            {
                var entry = _operations.LastOrDefault(predicate);

                if (entry != null)
                {
                    _operations.Remove(entry);

                    return entry;
                }
            }

            return null;
        }

        public int Count()
        {
            lock (_operations)
            {
                return _operations.Count;
            }
        }

        public List<OperationEntry> GetOperations()
        {
            lock (_operations)
            {
                // Returns a copy, so callers can iterate it without holding the lock.
                return _operations.Select(x => x).ToList();
            }
        }

        /// <summary>
        /// Appending puts the entry at the end, making it the next one DequeueOperation returns for
        /// a matching predicate.
        /// </summary>
        public void ReQueueOperation(OperationEntry entry)
        {
            lock (_operations)
            {
                _operations.Add(entry);
            }
        }
    }
}
