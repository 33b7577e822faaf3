/*
 * Past totals: absent minutes set against all minutes in the period.
 */
namespace ELDANOR.Data.Models.Absence.Tendency
{
    public class PastInfo
    {
        public int AbsenceMinutes { get; set; }
        public int Minutes { get; set; }
    }
}
