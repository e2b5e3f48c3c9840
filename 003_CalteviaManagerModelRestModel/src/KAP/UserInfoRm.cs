using System;

namespace Caltevia.Manager.Model.RestModel.KAP
{
    /// <summary>
    /// Signed-in user details. LanguageCode and CurrencyCode are the user's culture and currency
    /// settings for the manager.
    /// </summary>
    public class UserInfoRm
    {
        #region Properties

        /// <summary>
        /// Guid of user.
        /// </summary>
        public System.Guid UserGuid { get; set; }
        
        /// <summary>
        /// Last name of user.
        /// </summary>
        public String LastName { get; set; }

        /// <summary>
        /// First name of user.
        /// </summary>
        public String FirstName { get; set; }

        /// <summary>
        /// E-mail address of user.
        /// </summary>
        public String Email { get; set; }

        /// <summary>
        /// Language culture of manager.
        /// </summary>
        public String LanguageCode { get; set; }

        /// <summary>
        /// Currency code of manager.
        /// </summary>
        public String CurrencyCode { get; set; }

        #endregion
    }
}
