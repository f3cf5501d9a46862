/*
 * Declares OtpBaseRequestModel, a class with no members of its own.
 */
namespace GALREVAN.Identity.Models
{
    public class OtpBaseRequestModel
    {
    }
}
