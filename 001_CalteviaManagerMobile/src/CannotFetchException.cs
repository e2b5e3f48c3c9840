/*
 * An exception that only wraps an inner exception and passes a null message to the base.
 */
using System;

namespace Caltevia.Manager.Mobile
{
    public class CannotFetchException : Exception
    {
        public CannotFetchException(Exception innerException) : base(null, innerException)
        {

        }
    }
}
