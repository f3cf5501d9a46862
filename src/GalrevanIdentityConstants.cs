namespace GALREVAN.Identity.Authentication;

/// <summary>
/// Scheme names for sign-in. ApplicationScheme also serves as the sign-in cookie's name, so
/// renaming it changes the cookie browsers send, and cookies issued under the old name are no
/// longer read.
/// </summary>
public class GalrevanIdentityConstants
{
    /// <summary>
    /// The scheme used to identify Identity cookies. This value is for internal use only and should not be used.
    /// </summary>
    public const string ApplicationScheme = "GalrevanIdentity.ApplicationScheme";

    /// <summary>
    /// The scheme used to identify Identity external cookies. This value is for internal use only and should not be used.
    /// </summary>
    public const string ExternalScheme = "Galrevan.ExternalScheme";

    /// <summary>
    /// The scheme used to identify Identity two factor authentication cookies for non-remembered clients.
    /// This value is for internal use only and should not be used.
    /// </summary>
    public const string TwoFactorUserIdScheme = "Galrevan.TwoFactorUserIdScheme";

    /// <summary>
    /// The scheme used to identify Identity two factor authentication cookies for remembered clients.
    /// This value is for internal use only and should not be used.
    /// </summary>
    public const string TwoFactorRememberMeScheme = "Galrevan.TwoFactorRememberMeScheme";
}
