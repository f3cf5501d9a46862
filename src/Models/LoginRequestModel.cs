/*
 * Carries the credentials and options a client posts to log in, adding to the OTP request fields
 * inherited from its base type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models;

namespace GALREVAN.Identity.Authentication.Models
{
    public class LoginRequestModel : OtpBaseRequestModel
    {
        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        public string ApplicationId { get; set; }

        public string ApplicationCode { get; set; }

        /// <summary>
        /// Items are nullable, so entries may be null, and the list itself may be null.
        /// </summary>
        public List<UserTypeEnum?> TypeObjs { get; set; }

        public bool RememberMe { get; set; }

        public string? RecaptchaToken { get; set; }

        public string? RecaptchaVersion { get; set; }
    }
}
