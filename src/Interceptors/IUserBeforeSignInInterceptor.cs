/*
 * Declares an interceptor that receives only an application id and exposes an integer Order.
 */
using System;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Authentication.Interceptors
{
    public interface IUserBeforeSignInInterceptor
    {
        public int Order { get; }
        Task Intercept(Guid applicationId);
    }
}
