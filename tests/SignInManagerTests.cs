/*
 * Tests SignInManager against an Identity store held in a fresh in-memory database for each
 * service provider. Services registers two shared instances of one interceptor class, Order 2 then
 * Order 1, as both before-sign-in and after-sign-in hooks. Each hook appends an "order value" line
 * to the test's log, so the tests can check which hooks ran, in what order and with which
 * arguments. ServicesWithUser seeds user alice in App with the Admin role. NewRequest gives a
 * provider a request scope with an HttpContext, so sign-in cookies show up in the response
 * headers. Logins use the name ALICE, so each successful lookup depends on name normalization.
 */
using GALREVAN.Identity.Authentication;
using GALREVAN.Identity.Authentication.Configs;
using GALREVAN.Identity.Authentication.Interceptors;
using GALREVAN.Identity.Authentication.Models;
using GALREVAN.Identity.DB.Entities;
using GALREVAN.Identity.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

public class SignInManagerTests
{
    const string Password = "Secret-123";
    /// <summary>
    /// Both ids are new on each run, and OtherApp never gets a user.
    /// </summary>
    static readonly Guid App = Guid.NewGuid(), OtherApp = Guid.NewGuid();
    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so each test starts with an
    /// empty log.
    /// </summary>
    readonly List<string> log = [];

    class UsersDb(DbContextOptions<UsersDb> options) : IdentityDbContext<IdmUser, IdentityRole<Guid>, Guid>(options);

    class Interceptor(int order, List<string> log) : IUserBeforeSignInInterceptor, IUserAfterSignInInterceptor
    {
        public int Order => order;
        public Task Intercept(Guid applicationId) => Log(applicationId);
        /// <summary>
        /// The short overload logs "order flag" and the full one logs "order ip flag", so the
        /// expected logs show which overload SignInManager picked.
        /// </summary>
        public Task Intercept(Guid applicationId, IdmUser user, bool isLoginFailed) => Log(isLoginFailed);
        public Task Intercept(Guid applicationId, IdmUser user, string ipAddress, string userAgent, string device, bool isLoginFailed) =>
            Log($"{ipAddress} {isLoginFailed}");
        Task Log(object line) { log.Add($"{order} {line}"); return Task.CompletedTask; }
    }

    IServiceProvider Services(Dictionary<string, string?>? settings = null)
    {
        var services = new ServiceCollection();
        // A new database name for each provider keeps tests from seeing each other's users.
        var database = Guid.NewGuid().ToString();
        services.AddDbContext<UsersDb>(o => o.UseInMemoryDatabase(database));
        services.AddIdentityCore<IdmUser>().AddRoles<IdentityRole<Guid>>().AddEntityFrameworkStores<UsersDb>();
        // Settings may be empty; then there is no OtpSetting section and the first test expects
        // OtpSetting to be null.
        services.AddIdentityAuthentication(new ConfigurationBuilder().AddInMemoryCollection(settings ?? []).Build());
        // Registering Order 2 first checks that hooks run by Order and not by registration.
        foreach (var interceptor in new[] { new Interceptor(2, log), new Interceptor(1, log) })
            services.AddSingleton<IUserBeforeSignInInterceptor>(interceptor).AddSingleton<IUserAfterSignInInterceptor>(interceptor);
        return services.BuildServiceProvider();
    }

    // A scope and HttpContext for each request, as a web host gives them; synchronous, so the accessor stays set.
    static (ISignInManager, HttpContext) NewRequest(IServiceProvider provider)
    {
        var services = provider.CreateScope().ServiceProvider;
        var context = new DefaultHttpContext { RequestServices = services };
        services.GetRequiredService<IHttpContextAccessor>().HttpContext = context;
        return (services.GetRequiredService<ISignInManager>(), context);
    }

    async Task<IServiceProvider> ServicesWithUser()
    {
        // NewRequest later creates a new scope from this provider, and both reach the same
        // in-memory database through the captured name.
        var services = Services().CreateScope().ServiceProvider;
        await services.GetRequiredService<RoleManager<IdentityRole<Guid>>>().CreateAsync(new("Admin"));
        var users = services.GetRequiredService<UserManager<IdmUser>>();
        var user = new IdmUser { UserName = "alice", ApplicationId = App };
        await users.CreateAsync(user, Password);
        await users.AddToRoleAsync(user, "Admin");
        return services;
    }

    static LoginRequestModel Login(string password, string applicationId = "") =>
        new() { Username = "ALICE", Password = password, ApplicationId = applicationId, RememberMe = true };

    [Fact]
    public void Configuration_IsBoundWithDefaults()
    {
        var configured = Services(new() { ["AuthenticationSettings:OtpSetting:Issuer"] = "Galrevan" });
        Assert.Equal("Galrevan", configured.GetRequiredService<AuthenticationSettings>().OtpSetting.Issuer);
        Assert.Null(Services().GetRequiredService<AuthenticationSettings>().OtpSetting);
    }

    [Fact]
    public async Task SignInAsync_SignsInWithRolesAndRunsInterceptorsInOrder_AndSignOutAsyncRemovesTheCookie()
    {
        var (manager, context) = NewRequest(await ServicesWithUser());
        var response = await manager.SignInAsync(null, Login(Password, App.ToString()), "127.0.0.1", "curl", "phone");

        Assert.Equal(["Admin"], ((UserPrivilegeResultModel)response.Data!).Roles);
        // An expires attribute marks a persistent cookie, which RememberMe true in Login asks for.
        Assert.Matches("GalrevanIdentity.ApplicationScheme=.+expires=", context.Response.Headers.SetCookie.ToString());
        Assert.Equal([$"1 {App}", $"2 {App}", "1 127.0.0.1 False", "2 127.0.0.1 False"], log);
        await manager.SignOutAsync(null);
        // Sign-out replaces the cookie with an empty value whose expiry is in the past.
        Assert.Matches("GalrevanIdentity.ApplicationScheme=;.+1970", context.Response.Headers.SetCookie.ToString());
    }

    [Fact]
    public async Task SignInAsync_FailsWithoutSigningIn()
    {
        var (manager, context) = NewRequest(await ServicesWithUser());
        // A wrong password runs the before-hooks and failed after-hooks; OtherApp runs only the
        // before-hooks and then finds no user; a null id with an empty model id, and an empty
        // password, both fail before any hook.
        foreach (var (application, password) in new[] { (App, "Wrong-123"), (OtherApp, Password), ((Guid?)null, Password), (App, "") })
            Assert.False((await manager.SignInAsync(application, Login(password))).IsSuccess);

        Assert.Equal(0, context.Response.Headers.SetCookie.Count);
        Assert.Equal([$"1 {App}", $"2 {App}", "1 True", "2 True", $"1 {OtherApp}", $"2 {OtherApp}"], log);
    }

    [Fact]
    public async Task PasswordSignInAsync_FindsTheUserInItsApplication_AndIsSignedInAcceptsItsPrincipal()
    {
        var (manager, _) = NewRequest(await ServicesWithUser());
        Assert.True((await manager.PasswordSignInAsync(App, "alice", Password)).Succeeded);
        Assert.False((await manager.PasswordSignInAsync(OtherApp, "alice", Password)).Succeeded);
        // UserManager is exposed by the Identity base class, so the test casts to reach it.
        var user = await ((SignInManager)manager).UserManager.FindByNameAsync("alice");
        // CreateUserPrincipalAsync types the identity with the application scheme, which is what
        // makes IsSignedIn true here.
        Assert.True(manager.IsSignedIn(await manager.CreateUserPrincipalAsync(user!)));
    }
}
