/*
 * Models a login outcome as one of two variants: Success carries the login data and the address
 * migration data, and Failure carries a failure type and an exception. Callers tell the two apart
 * by type tests.
 */
using System;

namespace Caltevia.Manager.Mobile.Services.Login
{
    public class LoginResult
    {
        /// <summary>
        /// Private, so only the nested types can derive from LoginResult.
        /// </summary>
        private LoginResult()
        {
        }

        public class Success : LoginResult
        {
            public LoginData LoginData { get; }
            public AddressMigrationData AddressMigrationData { get; }

            public Success(LoginData loginData, AddressMigrationData addressMigrationData)
            {
                this.LoginData = loginData;
                this.AddressMigrationData = addressMigrationData;
            }
        }

        public class Failure : LoginResult
        {
            public FailureTypeEnum Type { get; set; }

            public Exception Ex { get;  }

            public Failure(FailureTypeEnum type, Exception ex)
            {
                Type = type;
                Ex = ex;
            }
        }
    }
}
