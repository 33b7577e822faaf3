/*
 * Teams templates with display labels, numbered implicitly from Education_Class_Team 0 to
 * Custom_Team_template 4. Identifiers use underscores where the labels use spaces and dashes.
 */
using System.ComponentModel;

namespace ELDANOR.Common.Office_365
{
    public enum TeamTypes
    {
        [Description("Education - Class Team")]
        Education_Class_Team,

        [Description("Standard")]
        Standard,

        [Description("Education - Staff Team")]
        Education_Staff_Team,

        [Description("Education - PLC team")]
        Education_PLC_team,

        [Description("Custom Team template")]
        Custom_Team_template
    }
}
