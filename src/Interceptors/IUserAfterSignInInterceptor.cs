/*
 * Declares an interceptor that takes an application id, an IdmUser and a failure flag, optionally
 * with client IP, user agent and device, and exposes an integer Order.
 */
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Identity.Authentication.Interceptors
{
    public interface IUserAfterSignInInterceptor
    {
        public int Order { get; }
        Task Intercept(Guid applicationId, IdmUser user, bool isLoginFailed);
        Task Intercept(Guid applicationId, IdmUser user, string ipAddress, string userAgent, string device, bool isLoginFailed);
    }
}
