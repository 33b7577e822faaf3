/*
 * Finds, for each student, the longest run of back-to-back absent records and returns one summary
 * per student, longest run first. Records are grouped by SLI_ID, sorted by StartDate and scanned
 * once with a running counter. Gaps between dates are not checked, so the run counts adjacent
 * records rather than calendar days.
 */
using AttendanceStatistics.Web.Models;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Services;

public static class ContinuousDaysCalculator
{
    public static List<ContinuousDaysResult> CalculateConsecutiveDays(List<ContinuousDay> attendanceData)
    {
        // Null or empty input returns an empty list instead of throwing.
        if (attendanceData == null || attendanceData.Count == 0)
        {
            return new List<ContinuousDaysResult>();
        }

        // Group by student (SLI_ID)
        var studentGroups = attendanceData.GroupBy(x => x.SLI_ID).ToList();
        var results = new List<ContinuousDaysResult>();


        foreach (var studentGroup in studentGroups)
        {
            var orderedData = studentGroup.OrderBy(x => x.StartDate).ToList();
            if (orderedData.Count == 0)
            {
                continue;
            }

            int maxStreak = 0;
            int currentStreak = 0;
            // A student with no absences keeps maxStreak at 0, so StartDate falls back to the
            // current time and EndDate stays null.
            DateTime? maxStartDate = DateTime.Now;
            DateTime? streakStartDate = null;
            DateTime? maxEndDate = null;

            foreach (var record in orderedData)
            {
                if (record.IsAbsent)
                {
                    if (currentStreak == 0)
                    {
                        streakStartDate = record.StartDate;
                    }
                    currentStreak++;

                    // Strict greater-than keeps the earliest of equally long runs: absent, absent,
                    // present, absent, absent reports the first pair.
                    if (currentStreak > maxStreak)
                    {
                        maxStreak = currentStreak;
                        maxStartDate = streakStartDate ?? DateTime.Now;
                        maxEndDate = record.StartDate;
                    }
                }
                else
                {
                    // Any record that is not absent ends the current run.
                    currentStreak = 0;
                    streakStartDate = null;
                }
            }

            // Name and login come from the student's earliest record.
            var firstRecord = orderedData[0];
            results.Add(new ContinuousDaysResult
            {
                SLI_ID = studentGroup.Key,
                studentname = firstRecord.studentname,
                login = firstRecord.login,
                ConsecutiveDays = maxStreak,
                StartDate = maxStartDate ?? DateTime.Now,
                EndDate = maxEndDate
            });
        }

        // Sort by consecutive days descending
        return results.OrderByDescending(x => x.ConsecutiveDays).ToList();
    }
}
