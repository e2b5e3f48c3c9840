/*
 * Immutable record of a user's name, Guid id and language, all fixed at construction and marked
 * [Serializable].
 */
using System;

namespace Caltevia.Manager.Mobile.Services.Login
{
    [Serializable]
    public class LoginData
    {
        public string Username { get; }
        public Guid UserId { get; }
        public string UserLanguage { get; }

        public LoginData(string username, Guid userId, string userLanguage)
        {
            Username = username;
            UserId = userId;
            UserLanguage = userLanguage;
        }
    }
}
