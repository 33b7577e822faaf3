/*
 * One student's absence row for an activity; AbsencePercent is a stored int and is not computed
 * from the minute fields.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class CourseActivityTable
    {
        public int AbsenceMinutes { get; set; }
        public int AbsencePercent { get; set; }
        public int AvailableMinutes { get; set; }
        public string StudentName { get; set; }
    }
}
