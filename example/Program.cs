// Example app: signs in the users of the "Users" configuration section.
using System.Security.Claims;
using GALREVAN.Identity.Authentication;
using GALREVAN.Identity.Authentication.Interceptors;
using GALREVAN.Identity.Authentication.Models;
using GALREVAN.Identity.DB.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);
// Each run starts with an empty in-memory store, so the accounts seeded below exist only while the
// process runs.
builder.Services.AddDbContext<UsersDb>(o => o.UseInMemoryDatabase("users"));
builder.Services.AddIdentityCore<IdmUser>().AddRoles<IdentityRole<Guid>>().AddEntityFrameworkStores<UsersDb>();
builder.Services.AddIdentityAuthentication(builder.Configuration);
// SignInManager receives every registered after-sign-in interceptor, so this one runs after each
// password check, at Order 0.
builder.Services.AddSingleton<IUserAfterSignInInterceptor, ConsoleInterceptor>();
var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    var users = scope.ServiceProvider.GetRequiredService<UserManager<IdmUser>>();
    // Each child of Users must give UserName, ApplicationId as a Guid and Password; a missing or
    // malformed ApplicationId throws in Guid.Parse, and a password the validators reject stops
    // startup.
    foreach (var entry in builder.Configuration.GetSection("Users").GetChildren())
    {
        var user = new IdmUser { UserName = entry["UserName"], ApplicationId = Guid.Parse(entry["ApplicationId"]!) };
        if (!(await users.CreateAsync(user, entry["Password"]!)).Succeeded)
            throw new InvalidOperationException($"User {user.UserName} is not valid.");
        if (entry["Role"] is string role)
        {
            // Creating a role that already exists returns a failed result rather than throwing,
            // and the result is ignored, so several users may name the same role.
            await scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole<Guid>>>().CreateAsync(new(role));
            await users.AddToRoleAsync(user, role);
        }
    }
}

// Passing null makes SignInAsync take the application id from the request body; the remote address
// may be null, and a missing Device header becomes an empty string, so the full Intercept overload
// is used.
app.MapPost("/login", (LoginRequestModel model, HttpContext context, ISignInManager signInManager) =>
    signInManager.SignInAsync(null, model, context.Connection.RemoteIpAddress?.ToString()!,
        context.Request.Headers.UserAgent.ToString(), context.Request.Headers["Device"].ToString()));
app.MapPost("/logout", (ISignInManager signInManager) => signInManager.SignOutAsync(null));
// Reports whether the request principal has an identity of the sign-in scheme, along with its
// name.
app.MapGet("/me", (ClaimsPrincipal user, ISignInManager signInManager) =>
    new { signedIn = signInManager.IsSignedIn(user), name = user.Identity?.Name });
app.Run();

class UsersDb(DbContextOptions<UsersDb> options) : IdentityDbContext<IdmUser, IdentityRole<Guid>, Guid>(options);

class ConsoleInterceptor : IUserAfterSignInInterceptor
{
    public int Order => 0;

    /// <summary>
    /// Sign-ins without client details log empty strings in their place.
    /// </summary>
    public Task Intercept(Guid applicationId, IdmUser user, bool isLoginFailed) =>
        Intercept(applicationId, user, "", "", "", isLoginFailed);

    public Task Intercept(Guid applicationId, IdmUser user, string ipAddress, string userAgent, string device, bool isLoginFailed) =>
        Console.Out.WriteLineAsync($"sign-in {applicationId} {user.UserName} {ipAddress} {userAgent} {device} failed={isLoginFailed}");
}
