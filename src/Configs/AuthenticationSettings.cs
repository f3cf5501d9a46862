/*
 * Holds authentication options bound from configuration; the three scheme names default to the
 * shared identity constants when configuration leaves them unset.
 */
using GALREVAN.Identity.Authentication;

namespace GALREVAN.Identity.Authentication.Configs
{
    public class AuthenticationSettings
    {
        public string DefaultAuthenticateScheme { get; set; } = GalrevanIdentityConstants.ApplicationScheme;

        public string ApplicationScheme { get; set; } = GalrevanIdentityConstants.ApplicationScheme;

        public string ExternalScheme { get; set; } = GalrevanIdentityConstants.ExternalScheme;

        /// <summary>
        /// No initializer, so this stays null unless configuration supplies it.
        /// </summary>
        public AuthenticationOtpSetting OtpSetting { get; set; }

    }

    public class AuthenticationOtpSetting {
        public string Issuer { get; set; }

    }
}
