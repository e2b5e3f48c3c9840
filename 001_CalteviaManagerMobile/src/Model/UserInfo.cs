/*
 * Cacheable user profile data: a Guid identifier, name parts, email, and language and currency
 * codes as strings.
 */
namespace Caltevia.Manager.Mobile.Model
{
    using System;

    public class UserInfo : Cacheable
    {
        public Guid UserGuid { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string Email { get; set; }

        public string LanguageCode { get; set; }

        public string CurrencyCode { get; set; }
    }
}
