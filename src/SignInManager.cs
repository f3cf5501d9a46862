/*
 * Extends the ASP.NET Core Identity sign-in manager so that users are found by user name within an
 * application id, and so that a sign-in runs ordered interceptor hooks. SignInAsync resolves the
 * application id and validates the login model. It then runs the before-interceptors, finds the
 * user and checks the password. On a wrong password it runs the after-interceptors with the
 * failure flag and returns a failed Response. Otherwise BuildSigninResponse issues the cookie,
 * runs the after-interceptors and returns the user's roles as Data. Principals, sign-in and
 * sign-out all use GalrevanIdentityConstants.ApplicationScheme.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Identity.Authentication.Interceptors;
using GALREVAN.Identity.Authentication.Models;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace GALREVAN.Identity.Authentication;

public class SignInManager : SignInManager<IdmUser>, ISignInManager
{
    /// <summary>
    /// Both lists are sorted once by Order in the constructor, lowest first, and every sign-in uses
    /// that order; OrderBy is stable, so equal Order values keep their registration order.
    /// </summary>
    private readonly List<IUserBeforeSignInInterceptor> _beforeSignInInterceptors;
    private readonly List<IUserAfterSignInInterceptor> _afterSignInInterceptors;

    public SignInManager(UserManager<IdmUser> userManager, IHttpContextAccessor contextAccessor,
        IUserClaimsPrincipalFactory<IdmUser> claimsFactory, IOptions<IdentityOptions> optionsAccessor,
        ILogger<SignInManager<IdmUser>> logger, IAuthenticationSchemeProvider schemes,
        IUserConfirmation<IdmUser> confirmation,
        IEnumerable<IUserBeforeSignInInterceptor> beforeSignInInterceptors,
        IEnumerable<IUserAfterSignInInterceptor> afterSignInInterceptors)
        : base(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes, confirmation)
    {
        _beforeSignInInterceptors = beforeSignInInterceptors.OrderBy(i => i.Order).ToList();
        _afterSignInInterceptors = afterSignInInterceptors.OrderBy(i => i.Order).ToList();
        // The base sign-in and sign-out calls then write and clear the cookie of this scheme
        // instead of the Identity default.
        AuthenticationScheme = GalrevanIdentityConstants.ApplicationScheme;
    }

    // IsSignedIn looks for an identity typed with AuthenticationScheme.
    public override async Task<ClaimsPrincipal> CreateUserPrincipalAsync(IdmUser user)
    {
        // Only the first identity of the base principal is used; its claims go into a new identity
        // typed with AuthenticationScheme, keeping the name and role claim types so Identity.Name
        // and role checks read the same claims.
        var identity = (await base.CreateUserPrincipalAsync(user)).Identities.First();
        return new(new ClaimsIdentity(identity.Claims, AuthenticationScheme, identity.NameClaimType, identity.RoleClaimType));
    }

    public Task<SignInResult> PasswordSignInAsync(Guid applicationId, string userName, string password) =>
        PasswordSignInAsync(applicationId, userName, password, false, false);

    /// <summary>
    /// The lookup is by application id plus normalized name, so the same name in another
    /// application returns SignInResult.Failed without any password check or lockout counting.
    /// </summary>
    public async Task<SignInResult> PasswordSignInAsync(Guid applicationId, string userName, string password,
        bool isPersistent, bool lockoutOnFailure) =>
        FindUser(applicationId, userName) is IdmUser user
            ? await PasswordSignInAsync(user, password, isPersistent, lockoutOnFailure) : SignInResult.Failed;

    /// <summary>
    /// All three client details are null here, which makes InterceptAfterSignInAsync call the short
    /// Intercept.
    /// </summary>
    public Task<Response> SignInAsync(Guid? applicationId, LoginRequestModel user) =>
        SignInAsync(applicationId, user, null!, null!, null!);

    public async Task<Response> SignInAsync(Guid? applicationId, LoginRequestModel user, string ipAddress,
        string userAgent, string device)
    {
        // An explicit applicationId wins; the model's ApplicationId string is used only when none
        // is passed and it parses as a Guid, so an empty or malformed string leaves it null and
        // the call fails.
        if (applicationId == null && Guid.TryParse(user.ApplicationId, out var parsedApplicationId))
            applicationId = parsedApplicationId;
        if (applicationId is not Guid application)
            return Failed("No application is given.");
        // With validateAllProperties left false, only Required attributes are checked; failing
        // here returns before any interceptor runs.
        if (!Validator.TryValidateObject(user, new ValidationContext(user), null))
            return Failed("The user name and password are required.");

        // Before-interceptors run ahead of the user lookup, so they also run for a name that is
        // then not found.
        foreach (var interceptor in _beforeSignInInterceptors)
            await interceptor.Intercept(application);

        var idmUser = FindUser(application, user.Username);
        // An unknown user gets the same message as a wrong password and no after-interceptor call,
        // since there is no user to pass.
        if (idmUser == null)
            return Failed("The user name or password is wrong.");

        // CheckPasswordSignInAsync checks the password and sign-in rules without issuing a cookie;
        // lockoutOnFailure is false, so a wrong password here does not count toward lockout.
        if (!(await CheckPasswordSignInAsync(idmUser, user.Password, false)).Succeeded)
        {
            await InterceptAfterSignInAsync(application, idmUser, ipAddress, userAgent, device, true);
            return Failed("The user name or password is wrong.");
        }

        // Roles are loaded before the cookie is issued and become the response Data.
        return await BuildSigninResponse(application, idmUser, ipAddress, userAgent, device, user.RememberMe,
            await LoadPrivilegesAsync(idmUser));
    }

    /// <summary>
    /// The base SignOutAsync clears the AuthenticationScheme cookie; each extra scheme is then
    /// signed out on the current HttpContext, and null means none.
    /// </summary>
    public async Task SignOutAsync(IEnumerable<string>? externalScheme)
    {
        await SignOutAsync();
        foreach (var scheme in externalScheme ?? [])
            await Context.SignOutAsync(scheme);
    }

    /// <summary>
    /// Overloads without client details pass nulls, so after-interceptors get the short Intercept.
    /// </summary>
    public async Task<Response> BuildSigninResponse(Guid applicationId, IdmUser user, bool isRememberMe) =>
        await BuildSigninResponse(applicationId, user, isRememberMe, await LoadPrivilegesAsync(user));

    public Task<Response> BuildSigninResponse(Guid applicationId, IdmUser user, bool isRememberMe,
        UserPrivilegeResultModel userPrivilegeResult) =>
        BuildSigninResponse(applicationId, user, null!, null!, null!, isRememberMe, userPrivilegeResult);

    public async Task<Response> BuildSigninResponse(Guid applicationId, IdmUser user, string ipAddress,
        string userAgent, string device, bool isRememberMe, UserPrivilegeResultModel userPrivilegeResult)
    {
        // The cookie is issued first, so after-interceptors are called with isLoginFailed false
        // only once the user is signed in.
        await SignInAsync(user, isRememberMe);
        await InterceptAfterSignInAsync(applicationId, user, ipAddress, userAgent, device, false);
        return new Response { IsSuccess = true, Data = userPrivilegeResult };
    }

    // The short Intercept serves sign-ins that give no ip address, user agent or device.
    private async Task InterceptAfterSignInAsync(Guid applicationId, IdmUser user, string? ipAddress,
        string? userAgent, string? device, bool isLoginFailed)
    {
        // The short overload is chosen only when all three details are null; if any one is given,
        // the full overload gets the others as null.
        foreach (var interceptor in _afterSignInInterceptors)
            await (ipAddress == null && userAgent == null && device == null
                ? interceptor.Intercept(applicationId, user, isLoginFailed)
                : interceptor.Intercept(applicationId, user, ipAddress!, userAgent!, device!, isLoginFailed));
    }

    private IdmUser? FindUser(Guid applicationId, string userName)
    {
        var normalizedUserName = UserManager.NormalizeName(userName);
        // NormalizeName uses the same normalizer that fills NormalizedUserName, so "ALICE" matches
        // "alice"; the result is null when the application has no such user.
        return UserManager.Users.FirstOrDefault(u => u.ApplicationId == applicationId && u.NormalizedUserName == normalizedUserName);
    }

    private async Task<UserPrivilegeResultModel> LoadPrivilegesAsync(IdmUser user) =>
        new() { Roles = await UserManager.GetRolesAsync(user) };

    /// <summary>
    /// Failed responses carry only the message; IsSuccess stays false and Data null.
    /// </summary>
    private static Response Failed(string message) => new() { Message = message };
}
