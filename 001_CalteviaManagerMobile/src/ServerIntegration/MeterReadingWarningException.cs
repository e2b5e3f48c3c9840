/*
 * Exception carrying a message and, optionally, a MeterReadingWarning. Warning stays null when
 * only a message is given.
 */
using System;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public class MeterReadingWarningException : Exception
    {
        public MeterReadingWarningException(string message) : base(message)
        {
        }

        public MeterReadingWarningException(string message, MeterReadingWarning warning) : base(message)
        {
            this.Warning = warning;
        }

        public MeterReadingWarning Warning { get; set; }
    }
}
