/*
 * Combines the daily AbsenceDay list with the future, past and trend summaries; all of them start
 * null.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence.Tendency
{
    public class AbsenceDaysResult
    {
        public List<AbsenceDay> Events { get; set; }
        public FutureInfo Future { get; set; }
        public PastInfo Past { get; set; }
        public TrendInfo Trend { get; set; }
    }
}
