/*
 * Reports exceptions to Raygun through the current Raygun client, sending them in the background
 * without waiting.
 */
using System;
using Caltevia.Manager.Mobile.Services;
using Mindscape.Raygun4Net;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class RaygunErrorLogger : IErrorLogger
    {
        public void Log(Exception exception)
        {
            RaygunClient.Current.SendInBackground(exception);
        }
    }
}
