/*
 * Serializable headmaster summary holding an average, daily counts and a DataSet of absence. Every
 * numeric member starts at -1, so a value that was never assigned differs from a real zero, and
 * the DataSet starts empty.
 */
using System;
using System.Data;

namespace ELDANOR.Data.Models.Absence
{
    [Serializable]
    public class HeadMaster
    {
	    public decimal HeadMaster_AvgAbsence { get; set; } = -1;
	    public DataSet HeadMaster_Absence_Dataset { get; set; } = new DataSet();
	    public decimal HeadMaster_DailyAbsence { get; set; } = -1;
	    public int HeadMaster_DailyActivityCount { get; set; } = -1;
	    public int HeadMaster_DailyCourseCount { get; set; } = -1;
	    public decimal HeadMaster_DailySickCount { get; set; } = -1;
	    public int HeadMaster_DailyStudentCount { get; set; } = -1;
	    public int HeadMaster_DailyTeacherCount { get; set; } = -1;
    }
}
