/*
 * Carries the refresh token string; validation rejects the request when it is missing.
 */
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.Identity.Authentication.Models
{
    public class RefreshTokenRequestModel
    {
        [Required]
        public string RefreshToken { get; set; }
    }
}
