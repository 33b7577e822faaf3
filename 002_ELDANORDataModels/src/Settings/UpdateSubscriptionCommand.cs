/*
 * Subscription choices as flags, plus SubTimetableHoursBefore, an integer hour count with no range
 * check here.
 */
namespace ELDANOR.Data.Models.Settings
{
    public class UpdateSubscriptionCommand 
    {
        public bool SubNews { get; set; }
        public bool SubTimetable { get; set; }
        public bool SubTimetableChanges { get; set; }
        public int SubTimetableHoursBefore { get; set; }
        public bool SubGrades { get; set; }

    }
}
