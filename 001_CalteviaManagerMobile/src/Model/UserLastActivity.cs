/*
 * Cacheable holder for a single DateTime of the last activity.
 */
namespace Caltevia.Manager.Mobile.Model
{
    using System;

    public class UserLastActivity : Cacheable
    {
        public DateTime LastActivity { get; set; }
    }
}
