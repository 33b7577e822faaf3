/*
 * Notification kinds with explicit values, where Unknown 0 is the default of the type.
 */
namespace ELDANOR.Common
{
    public enum NotificationType
    {
        Unknown = 0,
        News = 1,
        Timetable = 2,
        TimetableChanged = 3,
        Grades = 4,
        Alert = 5,
        RSSFeed = 6,
        Message = 7
    }
}
