/*
 * Enums for absence reports: the reporting period and the unit amounts are calculated in.
 */
namespace ELDANOR.Data.Models.Absence
{
    public enum ReportIntervalEnum
    {
        ThisYear = 0,
        CurrentMonth = 1,
        Custom = 2,
        Magic = 3
    }

    public enum CalculationView
    {
        Lessons = 0,
        Minutes = 1,
        Hours = 2
    }
}
