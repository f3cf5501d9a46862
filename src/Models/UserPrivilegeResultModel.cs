/*
 * Holds a user's role names; Roles starts as an empty list.
 */
namespace GALREVAN.Identity.Models
{
    public class UserPrivilegeResultModel
    {
        public IList<string> Roles { get; set; } = [];
    }
}
