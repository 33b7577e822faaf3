/*
 * Builds one student's absence timetable, newest first: lessons since the semester start date that
 * have a positive absence status, plus lessons newly added today. GetAbsenceTimetable fills
 * ControlOptions.AllowReason and SemesterStartdate from Settings when they are null and writes
 * them back onto the passed object, so a later call with the same options skips those lookups.
 * AllowReason decides both the SQL text and whether each row's reason column is read, so the two
 * must stay in step. The query runs through SqlHandler.FillDataSetAsync, and each result row
 * becomes a TimetableItem.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers.Absence
{
	/// <summary>
	/// Keeps no state; its one method works only through the connection and options it is given.
	/// </summary>
	public static class Statistics
	{
		/// <summary>
		///   Gets the AbsenceTimetable
		/// </summary>
		public static async Task<List<TimetableItem>> GetAbsenceTimetable(DbConnection conn, ControlOptions controlOptions, string username)
		{
			//ControlOptions.semesterStartdate is the semester startdate.
			if (controlOptions.AllowReason == null) controlOptions.AllowReason = Settings.GetAllowReason(conn, username);
			var timetableList = new List<TimetableItem>();

			// The first SELECT turns the username into SLI_ID and CPR; with no matching SLI row,
			// @SLI_ID stays 0. The first UNION branch takes statistics lessons from @startdate
			// onward. The second takes only new-entry lessons starting today, and rows owned by
			// 'DefaultAbsence' appear only once their start time has passed. Both branches drop
			// excluded lessons. With AllowReason, the reason is the admin notice message if
			// OverwriteStudentReason is 'True'; otherwise it is the student's reason with the
			// highest id for that lesson, or "" if neither exists.
			var selectstatement =
$@"
--Declare @startdate as date = '2019-01-01'
--Declare @username NvarChar(100) = '100000'


Declare @CPR NvarChar(100) = ''
Declare @SLI_ID Int = 0

SELECT top 1 @SLI_ID = ID, @CPR = CPR FROM SLI WHERE SLI_ID_Student = @username

Select AbsenceData.*
{(controlOptions.AllowReason.Value ? @"
, IsNull((
Case 
	When Absence_AdminAbsentNotices.OverwriteStudentReason = 'True' Then Absence_AdminAbsentNotices.Message
	Else reasons.reason
End), '') As AbsenceReasonText
" : "")}

From (
Select Distinct Absence_Stat_TimeTable.StartDateTime As RealStartDateTime
, Absence_Stat_TimeTable.EndDateTime As RealEndDateTime
, Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID
, Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
, ISNULL((
Case 
	When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
End)
, SkemaBrikkerAdminServers.DefaultAbsenceCode) AS status
, Absence_Stat_TimeTable_Students.Activity

From Absence_Stat_TimeTable_Students
Join Absence_Stat_TimeTable On Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID = Absence_Stat_TimeTable.SkemaBegivenhed_ID AND Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable.SkemaBrikkerAdminServers_ID
Left Join Absence_Stat_Register On Absence_Stat_Register.SkemaBegivenhed_ID=Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID AND Absence_Stat_Register.SkemaBrikkerAdminServers_ID=Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
	AND Absence_Stat_Register.SLI_ID = @SLI_ID
Left Join Absence_AdminAbsentNotices ON (Absence_Stat_TimeTable_Students.SLI_ID = Absence_AdminAbsentNotices.SLI_ID) 
    And (Absence_Stat_TimeTable.StartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where 
((
Case 
	When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
End) > 0)
And (Absence_Stat_TimeTable.Excluded = 0)
And (Absence_Stat_TimeTable_Students.Excluded = 0)
AND Absence_Stat_TimeTable_Students.SLI_ID = @SLI_ID
And Absence_Stat_TimeTable.StartDateTime >= @startdate

Union

Select Distinct Absence_TimeTableNewEntries.RealStartDateTime
, Absence_TimeTableNewEntries.RealEndDateTime
, Absence_Register.SkemaBegivenhed_ID
, Absence_Register.SkemaBrikkerAdminServers_ID
, ISNULL((
Case 
	When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
End)
, SkemaBrikkerAdminServers.DefaultAbsenceCode) AS status
, Absence_TimeTable_Students.Activity

From Absence_TimeTable_Students
Join Absence_TimeTableNewEntries On Absence_TimeTable_Students.SkemaBegivenhed_ID = Absence_TimeTableNewEntries.SkemaBegivenhed_ID And Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID = Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Left Join Absence_Register On Absence_Register.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_Register.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Register.SLI_ID = @SLI_ID
Left Join Absence_AdminAbsentNotices ON (Absence_Register.SLI_ID = Absence_AdminAbsentNotices.SLI_ID) 
    And (Absence_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where 
((
Case 
	When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
End) > 0)
And (Absence_TimeTableNewEntries.Excluded = 0)
And (Absence_TimeTable_Students.Excluded = 0)
And Absence_TimeTable_Students.SLI_ID = @SLI_ID

And (DateDiff(day, Absence_TimeTableNewEntries.RealStartDateTime, GetDate()) = 0)
And (
(Absence_Register.owner <> 'DefaultAbsence')
Or ((Absence_TimeTableNewEntries.RealStartDateTime <= GetDate() And (Absence_Register.owner = 'DefaultAbsence')))
)

) As AbsenceData

{(controlOptions.AllowReason.Value ? @"
Left Join Absence_AdminAbsentNotices ON (Absence_AdminAbsentNotices.SLI_ID = @SLI_ID) 
    And (Convert(Date, AbsenceData.RealStartDateTime) Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Left Join (
    Select Absence_Students_Reason.* 
    From Absence_Students_Reason
    Join (
        Select SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, Max(id) as last_id 
        From Absence_Students_Reason 
        Where
        SLI_ID = @SLI_ID
        Group by SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID
        ) As t2 On Absence_Students_Reason.id = t2.last_id
) As reasons On AbsenceData.SkemaBegivenhed_ID = reasons.SkemaBegivenhed_ID And AbsenceData.SkemaBrikkerAdminServers_ID = reasons.SkemaBrikkerAdminServers_ID
" : "")}

ORDER BY RealStartDateTime DESC
";

			var da = conn.CreateCommand();

			// In each branch a manual registration (autoregister 'False') takes the admin notice
			// status only when OverwriteManual is 'True', and an automatic one only when
			// OverwriteAutomatic is 'True'. With no registration, the notice status is used. The
			// WHERE clause repeats this CASE and keeps results above 0, so a NULL result drops the
			// row. Example: autoregister 'False', register status 1, notice status 3 and
			// OverwriteManual 'True' give 3, so the lesson is kept.
			da.CommandText = selectstatement;
			// The username goes in as an NVarChar parameter; only the AllowReason choice is
			// spliced into the SQL text.
			da.Parameters.Add(new SqlParameter
			{
				ParameterName = "@username",
				Value = username,
				SqlDbType = SqlDbType.NVarChar
			});
			// Must run before @startdate is added; the value found is kept on controlOptions for
			// the caller.
			controlOptions.SemesterStartdate = controlOptions.SemesterStartdate ?? Settings.GetSemesterStartdate(conn, username);
			da.Parameters.Add(new SqlParameter
			{
				ParameterName = "@startdate",
				Value = controlOptions.SemesterStartdate,
				SqlDbType = SqlDbType.DateTime
			});

			// The variable-assigning SELECT returns no result set, so Tables[0] holds the ordered
			// timetable rows.
			var ds = await SqlHandler.FillDataSetAsync(da);

			foreach (DataRow r in ds.Tables[0].Rows)
			{
				// Start and end times, admin server id and status are cast directly, so each must
				// be non-NULL in every row. The reason column is read only when AllowReason put it
				// in the query, because reading a column a DataRow lacks throws.
				timetableList.Add(new TimetableItem
				{
					TimeTableRealStartDateTime = (DateTime)r["RealStartDateTime"],
					TimeTableRealEndDateTime = (DateTime)r["RealEndDateTime"],
					TimetableId = r["SkemaBegivenhed_ID"].ToString(),
					AdminServerId = (int)r["SkemaBrikkerAdminServers_ID"],
					AbsenceStatus = (int)r["Status"],
					AbsenceReason = controlOptions.AllowReason.Value ? r["AbsenceReasonText"].ToString() : "",
					Subject = r["Activity"].ToString()
				});
			}
			// Rows keep the query's newest-first order; the list is empty when nothing matches.
			return timetableList;
		}
	}
}
