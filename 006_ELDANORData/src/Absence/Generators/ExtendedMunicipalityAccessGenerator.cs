/*
 * Reads one student's module and municipality-access dates, and builds that student's list of
 * Danish-education module tests, both keyed by the SLI_ID passed in. GetExtendedMunicipalityAccess
 * runs a single-row query and hands the row to RowToItem, which maps NULL columns to empty text or
 * default(DateTime). GetDanishEducationModuleTestStatus merges graded and scheduled module tests
 * from one SQL union, then pads the list so each test type appears.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ELDANOR.Data.Models.Absence.ExtendedMunicipalityAccess;

namespace ELDANOR.Data.Controllers.Absence.Generators
{
    public class ExtendedMunicipalityAccessGenerator
    {
        /// <summary>
        /// Returns null when no Students row passes the filters, because FirstOrDefault gets an
        /// empty list. The LEFT JOIN keeps the student even without an ExtendedMunicipalityAccess
        /// row; its two dates then arrive as NULL.
        /// </summary>
        public static ExtendedMunicipalityAccess GetExtendedMunicipalityAccess(DbConnection connection, int SLI_ID)
        {
            var parameters = new List<SqlParameter>
            {
                new("SLI_ID", SLI_ID)
            };
            var sql = @"
SELECT TOP 1
    Students.SkoleFag AS currentModule,
    Students.SkoleFag_betegnelse AS currentModuleLongName,
    Students.ExtraDateField1,
    Students.ExtraDateField2,
    Students.ExtraDateField3,
    Students.ExtraDateField4,
    Students.ExtraDateField5,
    ExtendedMunicipalityAccess.SearchableCV,
    ExtendedMunicipalityAccess.IndependentUseOfJobLog
FROM
Students
JOIN SLI ON Students.SLI_ID = SLI.ID
LEFT JOIN ExtendedMunicipalityAccess ON SLI.ID = ExtendedMunicipalityAccess.SLI_ID
WHERE Students.SLI_ID = @SLI_ID
AND RowType = 'WebHold.ludusHoldId DU'
AND AdminSystems_ID = 2
";
            return SqlHandler.ReadToModelList(connection, sql, parameters, RowToItem).FirstOrDefault();
        }
        /// <summary>
        /// Adds one entry per row whose course name is non-empty and whose evaluation form parses
        /// as a DanishEducationTestType. If at least one row was read, it then adds placeholders
        /// for the missing types.
        /// </summary>
        public static List<DanishEducationModuleTestStatus> GetDanishEducationModuleTestStatus(DbConnection connection, int SLI_ID)
        {
            // Ends up holding the SkoleFag of the last row read, whether or not that row became an
            // entry; the padding step depends on it.
            string? currentModule = "";
            var parameters = new List<SqlParameter>
            {
                new("SLI_ID", SLI_ID)
            };

            // The first UNION branch gives each DU student row with any Ludus grade for 'Modultest
            // <module>', with NULL dates. The second gives scheduled 'Modultest' entries whose
            // RealStartDate is not before GetDate(), with a NULL grade.
            var sql = @"
--Declare @SLI_ID int = 130;

Select distinct Students.SkoleFag
    , Course
    , GradeValue
    , EvaluationForm
    , Null As RealStartDateTime
    , Null As RealEndDateTime
From Students
Left Join Grades On Grades.SSN = Students.CPR
    And (Course like 'Modultest ' + Students.SkoleFag)
    And GradesAdminServers_ID in (
        Select distinct ID 
        From GradesAdminServers
        Where
        System = 'Ludus'
    )

Where 
Students.ActivityType = 'DU'
And Students.SLI_ID = @SLI_ID

Union

select SkemaBrikkerNewEntries.ActivityID As SkoleFag
, SkemaBrikkerNewEntries.Activity As Course
, Null As GradeValue
, SkemaBrikkerNewEntries.ActivityDescription As EvaluationForm
, SkemaBrikkerNewEntries.RealStartDateTime
, SkemaBrikkerNewEntries.RealEndDateTime
from SkemaBrikkerNewEntries
Join SkemaBrikker_Students On SkemaBrikkerNewEntries.SkemaBegivenhed_ID = SkemaBrikker_Students.SkemaBegivenhed_ID And SkemaBrikkerNewEntries.SkemaBrikkerAdminServers_ID = SkemaBrikker_Students.SkemaBrikkerAdminServers_ID
	And IsNull(SkemaBrikkerNewEntries.Activity, '') = IsNull(SkemaBrikker_Students.Activity, '')

where SkemaBrikkerNewEntries.Activity like 'Modultest %'
and RealStartDate >= GetDate()
And SkemaBrikker_Students.SLI_ID = @SLI_ID;
    ";

            var userDataset = SqlHandler.ReadSqlDataset(connection, sql, parameters);
            List<DanishEducationModuleTestStatus> returnValue = [];

            foreach (DataRow row in userDataset.Tables[0].Rows)
            {
                currentModule = row["SkoleFag"].ToString();
                string courseName = row["Course"].ToString();
                // A student row with no matching grade has a NULL Course, which ToString turns
                // into "", so it is skipped here. Spaces in the form become underscores first, so
                // 'A B' is tried as A_B.
                if (!string.IsNullOrEmpty(courseName)
                    && Enum.TryParse(row["EvaluationForm"].ToString().Replace(" ", "_"), out DanishEducationTestType parsedTestType))
                {
                    // Strips the prefix, e.g. 'Modultest 3' gives '3'.
                    string replacement = courseName.Replace("Modultest ", "");
                    // IsTestPassed is true only for the exact grade 'BESTÅET'. TestStatus is the
                    // grade when there is one; otherwise it is 'PLANLAGT' for scheduled rows, the
                    // only ones with a start time, else "". Graded rows always get default dates.
                    returnValue.Add(new DanishEducationModuleTestStatus
                    {
                        ModuleName = replacement,
                        danishEducationTestType = parsedTestType,
                        IsTestPassed = row["GradeValue"].ToString() == "BESTÅET",
                        TestStatus =
                            (
                                row["GradeValue"] != DBNull.Value ?
                                    row["GradeValue"].ToString() :
                                        (row["RealStartDateTime"] != DBNull.Value ? "PLANLAGT" : "")
                            ),
                        StartDateTime = row["RealStartDateTime"] == DBNull.Value ? default(DateTime) : (DateTime)row["RealStartDateTime"],
                        EndDateTime = row["RealEndDateTime"] == DBNull.Value ? default(DateTime) : (DateTime)row["RealEndDateTime"]
                    });
                }
            }

            // Skipped when no row was read, so an unknown student gets an empty list.
            if (!string.IsNullOrEmpty(currentModule))
            {
                List<DanishEducationTestType> allTestTypes = Enum.GetValues(typeof(DanishEducationTestType)).Cast<DanishEducationTestType>().ToList();
                foreach (DanishEducationTestType testType in allTestTypes)
                {
                    // Matches on test type alone, across all modules, so a type found for any
                    // module suppresses its placeholder; placeholders keep default dates.
                    if (!returnValue.Any(x => x.danishEducationTestType == testType))
                    {
                        returnValue.Add(new DanishEducationModuleTestStatus
                        {
                            ModuleName = currentModule,
                            danishEducationTestType = testType,
                            IsTestPassed = false,
                            TestStatus = "IKKE PLANLAGT"
                        });
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Maps ExtraDateField1 to 5, in order, to DanishEducationRightEndDate, CalculatedLostDate,
        /// LostDate, ExpectedEndDate and CalculatedExpectedEndDate. A missing date reads as
        /// DateTime.MinValue.
        /// </summary>
        private static ExtendedMunicipalityAccess RowToItem(DataRow row)
        {
            return new ExtendedMunicipalityAccess
            {
                currentModule = row["currentModule"] != DBNull.Value ? row["currentModule"].ToString() : string.Empty,
                currentModuleLongName = row["currentModuleLongName"] != DBNull.Value ? row["currentModuleLongName"].ToString() : string.Empty,
                DanishEducationRightEndDate = row["ExtraDateField1"] == DBNull.Value ? default(DateTime) : (DateTime)row["ExtraDateField1"],
                CalculatedLostDate = row["ExtraDateField2"] == DBNull.Value ? default(DateTime) : (DateTime)row["ExtraDateField2"],
                LostDate = row["ExtraDateField3"] == DBNull.Value ? default(DateTime) : (DateTime)row["ExtraDateField3"],
                ExpectedEndDate = row["ExtraDateField4"] == DBNull.Value ? default(DateTime) : (DateTime)row["ExtraDateField4"],
                CalculatedExpectedEndDate = row["ExtraDateField5"] == DBNull.Value ? default(DateTime) : (DateTime)row["ExtraDateField5"],
                SearchableCurriculumVitaeDate = row["SearchableCV"] == DBNull.Value ? default(DateTime) : (DateTime)row["SearchableCV"],
                IndependentUseOfJobLogDate = row["IndependentUseOfJobLog"] == DBNull.Value ? default(DateTime) : (DateTime)row["IndependentUseOfJobLog"]
            };
        }
    }
}
