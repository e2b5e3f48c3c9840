/*
 * Logs a single exception object.
 */
using System;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IErrorLogger
    {
        void Log( Exception exception );
    }
}
