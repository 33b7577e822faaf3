/*
 * IMS organisation levels: the same first five members as DepartmentTypes, with equal values, plus
 * national 5.
 */
using System.ComponentModel;

namespace ELDANOR.Common.IMS
{
    public enum Organizations
    {
        [Description("Department")]
        department,

        [Description("School")]
        school,

        [Description("District")]
        district,

        [Description("Local")]
        local,

        [Description("State")]
        state,

        [Description("National")]
        national
    }
}
