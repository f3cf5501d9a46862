/*
 * Registers identity authentication. It binds settings from the "AuthenticationSettings" section
 * and exposes them as a singleton. It also adds a scoped sign-in manager and a cookie handler that
 * serves as the default authenticate scheme.
 */
using GALREVAN.Identity.Authentication.Configs;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Identity.Authentication;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddIdentityAuthentication(this IServiceCollection services,
        IConfiguration configuration)
    {
        var authenticationSettings = configuration.GetSection("AuthenticationSettings").Get<AuthenticationSettings>();

        // Falls back to defaults when the section is missing, so consumers never receive a null
        // settings instance.
        if (authenticationSettings == null)
            authenticationSettings = new AuthenticationSettings();

        services.AddSingleton(typeof(AuthenticationSettings), authenticationSettings);
        services.AddHttpContextAccessor();
        services.AddScoped<ISignInManager, SignInManager>();

        // The cookie handler is registered under the application scheme, and its cookie carries
        // the same name.
        services.AddAuthentication(options =>
                {
                    options.DefaultAuthenticateScheme = GalrevanIdentityConstants.ApplicationScheme;
                })
                .AddCookie(GalrevanIdentityConstants.ApplicationScheme, o =>
                {
                    o.Cookie.Name = GalrevanIdentityConstants.ApplicationScheme;
                });

        return services;
    }
}
