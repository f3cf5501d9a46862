/*
 * Identity user with a Guid key, tied to one application id.
 */
using Microsoft.AspNetCore.Identity;

namespace GALREVAN.Identity.DB.Entities
{
    public class IdmUser : IdentityUser<Guid>
    {
        public Guid ApplicationId { get; set; }
    }
}
