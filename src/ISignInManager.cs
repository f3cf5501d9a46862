/*
 * Declares the sign-in contract for IdmUser accounts. Members shaped like ASP.NET Core Identity's
 * return SignInResult, ClaimsPrincipal, bool or a bare Task. Application-scoped members take an
 * application Guid and return the framework Response. Each longer overload of PasswordSignInAsync,
 * SignInAsync and BuildSigninResponse adds parameters such as persistence, lockout, privilege
 * results, or the client's IP address, user agent and device.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.Options;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Authentication.Models;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models;
using System.Security.Claims;

namespace GALREVAN.Identity.Authentication
{
    public interface ISignInManager
    {
        Task<bool> CanSignInAsync(IdmUser user);
        Task<SignInResult> CheckPasswordSignInAsync(IdmUser user, string password, bool lockoutOnFailure);
        Task<ClaimsPrincipal> CreateUserPrincipalAsync(IdmUser user);
        bool IsSignedIn(ClaimsPrincipal principal);
        Task<bool> IsTwoFactorClientRememberedAsync(IdmUser user);
        /// <summary>
        /// This overload takes no persistence or lockout flags, so the implementation decides their
        /// values.
        /// </summary>
        Task<SignInResult> PasswordSignInAsync(Guid applicationId, string userName, string password);
        Task<SignInResult> PasswordSignInAsync(Guid applicationId, string userName, string password, bool isPersistent, bool lockoutOnFailure);
        Task<SignInResult> PasswordSignInAsync(IdmUser user, string password, bool isPersistent, bool lockoutOnFailure);
        Task RefreshSignInAsync(IdmUser user);
        Task SignInAsync(IdmUser user, AuthenticationProperties authenticationProperties, string? authenticationMethod = null);
        /// <summary>
        /// Here the application id is nullable, unlike the PasswordSignInAsync and
        /// BuildSigninResponse overloads, which require a Guid.
        /// </summary>
        Task<Response> SignInAsync(Guid? applicationId, LoginRequestModel user);
        Task<Response> SignInAsync(Guid? applicationId, LoginRequestModel user, string ipAddress, string userAgent, string device);
        Task SignInAsync(IdmUser user, bool isPersistent, string? authenticationMethod = null);
        Task SignInWithClaimsAsync(IdmUser user, AuthenticationProperties authenticationProperties, IEnumerable<Claim> additionalClaims);
        Task SignInWithClaimsAsync(IdmUser user, bool isPersistent, IEnumerable<Claim> additionalClaims);
        Task SignOutAsync();
        /// <summary>
        /// The scheme list itself may be null. The parameterless overload takes no list at all.
        /// </summary>
        Task SignOutAsync(IEnumerable<string>? externalScheme);
        Task<Response> BuildSigninResponse(Guid applicationId, IdmUser user, bool isRememberMe);
        Task<Response> BuildSigninResponse(Guid applicationId, IdmUser user, bool isRememberMe, UserPrivilegeResultModel userPrivilegeResult);
        /// <summary>
        /// The widest overload pairs the privilege result with the same client IP, user agent and
        /// device strings as the longest SignInAsync overload.
        /// </summary>
        Task<Response> BuildSigninResponse(Guid applicationId, IdmUser user, string ipAddress, string userAgent, string device, bool isRememberMe, UserPrivilegeResultModel userPrivilegeResult);

    }
}
