/*
 * Absence marks with display text in Description. None is -1, which lies outside the 0 to 3 range
 * the other members use.
 */
using System.ComponentModel;

namespace ELDANOR.Common.Absence
{
    public enum AbsenceCodes
    {
        [Description("Attended")]
        Attended = 0,

        [Description("Too late")]
        TooLate = 1,

        [Description("Approved absence")]
        ApprovedAbsence = 2,

        [Description("Illegal absence")]
        IllegalAbsence = 3,

        [Description("None")]
        None = -1
    }
}
