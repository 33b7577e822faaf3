/*
 * Holds the signed-in user's token, image, variables and access level; the access level starts as
 * Teacher until it is assigned.
 */
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models;

namespace AttendanceStatistics.Web.Managers
{
    public class UserAccessManager
    {
        public string Token { get; set; }
        public string UserImage { get; set; }
        public UserVariables UserVariablesObject { get; set; }
        public AccessLevel UserAccessLevel { get; set; } = AccessLevel.Teacher;
    }
}
