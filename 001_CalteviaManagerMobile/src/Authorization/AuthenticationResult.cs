/*
 * Closed result type: the private constructor lets only the nested Success and Failure derive, so
 * callers can branch with type checks. Failure carries an exception only when one was caught;
 * otherwise Ex is null.
 */
using System;

namespace Caltevia.Manager.Mobile.Authorization
{
    public class AuthenticationResult
    {
        private AuthenticationResult()
        {
        }

        public class Success : AuthenticationResult
        {
            public Authentication Authentication { get; }

            public Success(Authentication authentication)
            {
                Authentication = authentication;
            }
        }
        public class Failure: AuthenticationResult
        {
            public Exception Ex { get; }

            public Failure()
            {

            }

            public Failure(Exception ex)
            {
                Ex = ex;
            }
        }
    }
}
