using System;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    /// <summary>
    /// The signed-in user as the app holds it in memory.
    /// </summary>
    public class FormsAppCurrentUserProvider : ICurrentUserProvider
    {
        public string Username
        {
            get => App.CurrentApp.LoggedInUsername;
            set => App.CurrentApp.LoggedInUsername = value;
        }

        public string DisplayName => Username;

        public Guid? UserId
        {
            get => App.CurrentApp.LoggedInUserId;
            set => App.CurrentApp.LoggedInUserId = value;
        }
    }
}
