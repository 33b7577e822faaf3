/*
 * Check-in calculation strategies, lessons-based 0 or minutes-based 1, each with a Description
 * display label.
 */
using System.ComponentModel;
using ELDANOR.Common.Office_365;

namespace ELDANOR.Common.Absence
{
    public enum CheckInCalculationStrategy
    {
        [Description("Lessons based")]
        LessonsBased = 0,
        [Description("Minutes based")]
        MinutesBased = 1
    }
}
