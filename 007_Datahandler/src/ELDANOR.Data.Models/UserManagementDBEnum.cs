// Named by 007 CommonFunctions/UserManagement.cs (using static ELDANOR.Data.Models.UserManagementDBEnum); no member is used.
namespace ELDANOR.Data.Models
{
    /// <summary>
    /// Has no members, so importing it with using static brings in no names.
    /// </summary>
    public static class UserManagementDBEnum
    {
    }
}
