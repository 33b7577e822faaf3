/*
 * Builds absence follow-up figures per student for one activity and date range, and writes
 * follow-up log entries. GenerateFollowup runs one embedded SQL script that returns four result
 * sets and copies them into the nested row classes. It then pairs each student with that student's
 * event rows, first message row and first note row. CalculateFollowupDataForStudent turns those
 * into an absence percentage and the longest run of days with no present minutes, using
 * CalculateContinoiusEventDate to collapse events into one total per day. CreateAbsenceFollowUpLog
 * runs a separate script that records one sent message.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ELDANOR.Data.Models.Absence;

namespace ELDANOR.Data.Controllers.Absence.Generators
{
    public class FollowupGenerator
    {
        /// <summary>
        /// One row of the first result set, describing a student to follow up.
        /// </summary>
        public class StudentInfo
        {
            public int SLI_ID;
            public string InternshipCategoryCode;
            public string GivenName;
            public string SurName;
            public string Username;
            public bool hasNotes;
            public string cprNumber;
        }

        /// <summary>
        /// One row of the second result set: a schedule event for a student with its absent,
        /// present and total minutes; StartDate is the key used to group events into whole days.
        /// </summary>
        public class EventDate
        {
            public DateTime StartDate;
            public DateTime StartDateTime;
            public int SLI_ID;
            public string SkemaBegivenhed_ID;
            public int SkemaBrikkerAdminServers_ID;
            public int Status;
            public int absmunites;
            public int presminutes;
            public int TotalMinutes;
        }

        /// <summary>
        /// One row of the third result set; only the first row found per SLI_ID is used.
        /// </summary>
        public class MessageData
        {
            public int SLI_ID;
            public DateTime LastMsgSent;
            public string LastMsgSentBy;
        }

        /// <summary>
        /// One row of the fourth result set; only the first row found per SLI_ID is used.
        /// </summary>
        public class BeAwareData
        {
            public int SLI_ID;
            public string note;
        }

        public static IEnumerable<FollowupData> GenerateFollowup(DbConnection connection, string activity, DateTime startDate, DateTime endDate, List<string> activityTypes)
        {
            // endDate is moved to the last millisecond of its day so that the whole end day falls
            // inside the range.
            var parameters = new List<SqlParameter> {
                new SqlParameter("activity", activity),
                new SqlParameter("startDate", startDate),
                new SqlParameter { DbType = DbType.DateTime2, ParameterName = "endDate", Value = endDate.Date.AddDays(1).AddMilliseconds(-1) }
            };
            var sql = Helper.LoadResourceAsString(@"Resources.Sql.Absence.School.StudentAbsencePrDayForFollowup.sql");
            var command = connection.CreateCommand();

            command.CommandText = sql;
            command.CommandTimeout = SqlHandler.CommandTimeout;
            command.Parameters.AddRange(parameters.ToArray());

            // A null list is replaced by a one-element list so the ActivityTypes parameter is
            // always added to the command; how the script treats that element is decided in SQL.
            if (activityTypes == null)
            {
                activityTypes = new List<string> { "" };
            }

            command.Parameters.Add(SQL.ConvertToSQLParameter(activityTypes, "ActivityTypes"));

            var students = new List<StudentInfo>();
            var eventsData = new List<EventDate>();
            var lastMessageData = new List<MessageData>();
            var beAwareNotes = new List<BeAwareData>();

            // The script must return at least four result sets in this order: students, events,
            // last messages, notes; with fewer, the Tables indexer below throws.
            DataSet ds = SqlHandler.FillDataSet(command);

            var dt = ds.Tables[0];
            var dt1 = ds.Tables[1];
            var dt2 = ds.Tables[2];
            var dt3 = ds.Tables[3];


            // The casts on SLI_ID and hasNotes throw on NULL, while the name, username and CPR
            // columns use "as string" and turn NULL into null.
            foreach (DataRow dr in dt.Rows)
            {
                students.Add(new StudentInfo
                {
                    SLI_ID = (int)dr["SLI_ID"],
                    GivenName = dr["GivenName"] as string,
                    SurName = dr["SurName"] as string,
                    Username = dr["Username"] as string,
                    hasNotes = (int)dr["hasNotes"] == 1,
                    cprNumber = dr["CPR"] as string
                });
            }

            foreach (DataRow dr in dt1.Rows)
            {
                eventsData.Add(new EventDate
                {
                    StartDate = (DateTime)dr["StartDate"],
                    StartDateTime = (DateTime)dr["StartDateTime"],
                    SLI_ID = (int)dr["SLI_ID"],
                    SkemaBegivenhed_ID = (string)dr["SkemaBegivenhed_ID"],
                    SkemaBrikkerAdminServers_ID = (int)dr["SkemaBrikkerAdminServers_ID"],
                    Status = (int)dr["Status"],
                    absmunites = (int)dr["absminutes"],
                    presminutes = (int)dr["presminutes"],
                    TotalMinutes = (int)dr["TotalMinutes"],

                });
            }

            foreach (DataRow dr in dt2.Rows)
            {
                lastMessageData.Add(new MessageData
                {
                    LastMsgSent = (DateTime)dr["LastMsgSent"],
                    LastMsgSentBy = (string)dr["LastMsgSentBy"],
                    SLI_ID = (int)dr["SLI_ID"]
                });
            }

            foreach (DataRow dr in dt3.Rows)
            {
                beAwareNotes.Add(new BeAwareData
                {
                    note = (string)dr["note"],
                    SLI_ID = (int)dr["SLI_ID"]
                });
            }

            // Select is lazy, so the follow-up data is computed each time the result is
            // enumerated. Each student scans the full event, message and note lists so that only
            // that student's rows feed the calculation, and a missing message or note row arrives
            // as null.
            return students.Select(studentInfo => CalculateFollowupDataForStudent(studentInfo, eventsData.Where(ed => ed.SLI_ID == studentInfo.SLI_ID), lastMessageData.FirstOrDefault(ms => ms.SLI_ID == studentInfo.SLI_ID), beAwareNotes.FirstOrDefault(note => note.SLI_ID == studentInfo.SLI_ID)));

        }

        private static FollowupData CalculateFollowupDataForStudent(StudentInfo studentInfo, IEnumerable<EventDate> days, MessageData messageData, BeAwareData beAwareData)
        {
            var followup = new FollowupData
            {
                SLI_ID = studentInfo.SLI_ID,
                GivenName = studentInfo.GivenName,
                SurName = studentInfo.SurName,
                StudieNR = studentInfo.Username,
                InternshipCategoryCode = studentInfo.InternshipCategoryCode,
                LastMsgSent = messageData?.LastMsgSent,
                LastMsgSentBy = messageData?.LastMsgSentBy,
                hasNotes = studentInfo.hasNotes,
                BeAwareNote = beAwareData?.note,
                CPR = studentInfo.cprNumber
            };
            // Gives the percentage of scheduled minutes not present. For example, 300 total and
            // 240 present gives (300 - 240) / 300 * 100 = 20. With no events both sums are 0, and
            // the float division gives NaN.
            followup.AbsencePercent = ((float)days.Sum(d => d.TotalMinutes) - (float)days.Sum(d => d.presminutes)) / days.Sum(d => d.TotalMinutes) * 100;
            int current = 0;
            // Events are grouped by StartDate in the order each date first appears in the SQL
            // rows, so the run count below depends on the script returning days in date order.
            var absenceDays = days.GroupBy(d => d.StartDate).Select(CalculateContinoiusEventDate);
            // current counts consecutive days with zero present minutes and resets to 0 on any day
            // with presence; Max keeps the highest count. For example, absent, absent, present,
            // absent yields 1, 2, 0, 1, so the result is 2. For a student with no events, Max over
            // the empty sequence throws InvalidOperationException.
            followup.ContinoiusAbsenceDays = absenceDays.Select(d => d.PresentMinutes == 0).Max(isAbs => current = isAbs ? ++current : 0);
            return followup;
        }

        /// <summary>
        /// Every event in a group shares the same StartDate, so the first one supplies it; presence
        /// is summed across all events of the day.
        /// </summary>
        private static AbsencePrDay CalculateContinoiusEventDate(IEnumerable<EventDate> days)
        {
            return new AbsencePrDay
            {
                StartDate = days.First().StartDate,
                PresentMinutes = days.Sum(d => d.presminutes)
            };
        }

        /// <summary>
        /// Executes the log script once; ExecuteNonQuery needs the connection to be open already,
        /// and this command keeps the provider's default timeout rather than
        /// SqlHandler.CommandTimeout.
        /// </summary>
        public static void CreateAbsenceFollowUpLog(DbConnection connection, string SLI_ID, string message, string emailSubject, bool isEmail, bool isCsv, DateTime createdDate, string messageFrom, string messageTo, string createdByID)
        {
            var parameters = new List<SqlParameter> {
                new SqlParameter("SLI_ID", SLI_ID),
                new SqlParameter("message", message),
                new SqlParameter("emailSubject", emailSubject),
                new SqlParameter("isEmail", isEmail),
                new SqlParameter("IsCSV", isCsv),
                new SqlParameter("createdDate", createdDate),
                new SqlParameter("messageFrom", messageFrom),
                new SqlParameter("messageTo", messageTo),
                new SqlParameter("createdByID", createdByID)
                
            };
            var sql = Helper.LoadResourceAsString(@"Resources.Sql.Absence.Student.AbsenceFollowUpLog.sql");
            var command = connection.CreateCommand();

            command.CommandText = sql;
            command.Parameters.AddRange(parameters.ToArray());

            command.ExecuteNonQuery();
        }
    }
}
