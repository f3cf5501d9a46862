/*
 * Declares UserTypeEnum, an enumeration that has no members.
 */
namespace GALREVAN.Identity.Entities.Enums
{
    public enum UserTypeEnum
    {
    }
}
