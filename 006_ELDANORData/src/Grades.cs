/*
 * Reads a student's grade display settings and grade rows from the local database. GetSettings
 * combines the caller's app settings (column list and default view) with term periods parsed from
 * the GradesAdminServers linked to the student's grades. GetGrades runs an embedded SQL script and
 * maps each row to a GradeItem, picking US or plain description columns by language. Both pass the
 * username through SqlHandler.InjectProtect before binding it as an NVarChar parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ELDANOR.Common;
using static ELDANOR.Common.App;
using ELDANOR.Data.Models;

namespace ELDANOR.Data.Controllers
{
    public static class Grades
    {
        /// <summary>
        /// appGradeColumns is a comma-separated list of column names and appDefaultGradeView is a
        /// GradesViewType member name; both fall back to defaults when empty or not parsable.
        /// </summary>
        public static GradeSettings GetSettings(DbConnection localSqlConnection, string username, string appGradeColumns, string appDefaultGradeView)
        {
            SqlHandler.InjectProtect(ref username);
            SqlHandler.InjectProtect(ref appDefaultGradeView);
            // An empty or whitespace column setting uses the four default columns; a supplied one
            // is protected and then split as it is, so spaces around commas stay part of the
            // names.
            if (string.IsNullOrWhiteSpace(appGradeColumns))
            {
                appGradeColumns = "EducationDescription,CourseDescription,EvaluationFormDescription,GradeValue";
            }
            else
            {
                SqlHandler.InjectProtect(ref appGradeColumns);
            }

            var returnObj = new GradeSettings
            {
                UseColumns = new List<string>(appGradeColumns.Split(','))
            };
            try
            {
                // Enum.Parse here is case-sensitive; an unknown name, empty text or null raises an
                // ArgumentException (or a subclass of it), and the view then falls back to
                // SingleLine.
                returnObj.GradesViewType = (GradesViewType)Enum.Parse(
                    enumType: typeof(GradesViewType),
                    value: appDefaultGradeView);

            }
            catch (ArgumentException)
            {
                returnObj.GradesViewType = GradesViewType.SingleLine;
            }

            var cmd = localSqlConnection.CreateCommand();
            // Selects the distinct non-empty Terms values of the admin servers that hold grades
            // for a student whose StudieNr equals the username.
            cmd.CommandText = @"
Select Distinct Terms from GradesAdminServers
Where
(ID In (Select GradesAdminServers_ID From Grades Where (SSN In (select Top 1 Cpr From Students Where (StudieNr = '' + @username + ''))) ))
And (Terms <> '')
Order by Terms
";
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@username",
                Value = username,
                SqlDbType = SqlDbType.NVarChar
            });
            var dsGradeDatesRunningSchool = SqlHandler.FillDataSet(cmd);
            // Only the first row's Terms value is parsed, even when several distinct values come
            // back; no rows gives an empty term list.
            if (dsGradeDatesRunningSchool.Tables[0].Rows.Count > 0)
            {
                var terms = new List<GradeItemTerm>();
                // Terms holds periods separated by '¤', each written as 'dd-MM;dd-MM'. Example:
                // '01-08;31-12¤01-01;30-06' gives two terms, 1 Aug to 31 Dec and 1 Jan to 30 Jun.
                var onlyTermStrings = dsGradeDatesRunningSchool.Tables[0].Rows[0]["Terms"].ToString().Split('¤');
                foreach (var termString in onlyTermStrings)
                {
                    var validFromTo = termString.Split(';');

                    var splitSlash = validFromTo[0].Split('-');
                    var month = int.Parse(splitSlash[1]);
                    var day = int.Parse(splitSlash[0]);
                    // Every term is placed in the current calendar year, so a period such as
                    // '01-08;31-01' ends before it starts; int.Parse or the DateTime constructor
                    // throw on a malformed part or an impossible day such as 29-02 in a non-leap
                    // year.
                    var termStart = new DateTime(DateTime.Now.Year, month, day);

                    splitSlash = validFromTo[1].Split('-');
                    month = int.Parse(splitSlash[1]);
                    day = int.Parse(splitSlash[0]);
                    var termEnd = new DateTime(DateTime.Now.Year, month, day);

                    var term = new GradeItemTerm
                    {
                        TermStart = termStart,
                        TermEnd = termEnd,
                    };
                    terms.Add(term);
                }
                returnObj.Terms = terms;
            }
            else
            {
                returnObj.Terms = new List<GradeItemTerm>();
            }
            return returnObj;
        }

        /// <summary>
        /// Returns one GradeItem per row of the embedded GetGrades script; en or en_GB selects the
        /// US description columns, and any other language selects the plain ones.
        /// </summary>
        public static List<GradeItem> GetGrades(DbConnection localSqlConnection, string username, LanguageTypes languageTypes = LanguageTypes.da_DK)
        {
            SqlHandler.InjectProtect(ref username);
            // The script is loaded from the assembly's embedded resources and must use the
            // @username parameter bound below.
            var sql = Helper.LoadResourceAsString("Resources.Sql.Grades.GetGrades.sql");

            var cmd = localSqlConnection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter
            {
                ParameterName = "@username",
                Value = username,
                SqlDbType = SqlDbType.NVarChar
            });
            var dsGrades = SqlHandler.FillDataSet(cmd);
            var grades = new List<GradeItem>();
            foreach (DataRow row in dsGrades.Tables[0].Rows)
            {
                // DueDate and GradesAdminServers_ID are cast directly, so those columns must be
                // non-null datetime and int values; the other columns go through ToString, which
                // turns DBNull into an empty string.
                var grade = new GradeItem
                {
                    DueDate = (DateTime)row["DueDate"],
                    GradesId = row["Grades_ID"].ToString(),
                    GradesAdminServersId = (int)row["GradesAdminServers_ID"],
                    EducationNumber = row["EducationNumber"].ToString(),
                    EducationDescription = row["EducationDescription"].ToString(),
                    EducationShortDescription = row["EducationShortDescription"].ToString(),
                    Course = row["Course"].ToString(),
                    CourseLevel = row["CourseLevel"].ToString(),
                    GradeValue = row["GradeValue"].ToString(),
                    GradeScale = row["GradeScale"].ToString(),
                    GradeScaleDescription = row["GradeScaleDescription"].ToString(),
                    GradeScaleShortDescription = row["GradeScaleShortDescription"].ToString(),
                    GradeType = row["GradeType"].ToString(),
                    GradeTypeDescription = row["GradeTypeDescription"].ToString(),
                    GradeTypeShortDescription = row["GradeTypeShortDescription"].ToString(),
                    Evaluation = row["Evaluation"].ToString(),
                    EvaluationForm = row["EvaluationForm"].ToString(),
                    EvaluationFormDescription = row["EvaluationFormDescription"].ToString(),
                    EvaluationFormShortDescription = row["EvaluationFormShortDescription"].ToString(),
                    Comment = row["Comment"].ToString(),
                    ECTS = row["ECTS"].ToString(),
                };

                if (languageTypes == LanguageTypes.en || languageTypes == LanguageTypes.en_GB)
                {
                    grade.CourseDescription = row["CourseDescriptionUS"].ToString();
                    grade.CourseShortDescription = row["CourseShortDescriptionUS"].ToString();
                    grade.GradeValueDescription = row["GradeValueDescriptionUS"].ToString();
                }
                else
                {
                    grade.CourseDescription = row["CourseDescription"].ToString();
                    grade.CourseShortDescription = row["CourseShortDescription"].ToString();
                    grade.GradeValueDescription = row["GradeValueDescription"].ToString();
                }

                // For English, each US description that came back empty is replaced by its
                // plain-column value, one field at a time.
                if (languageTypes == LanguageTypes.en || languageTypes == LanguageTypes.en_GB)
                {
                    if (grade.CourseDescription == "")
                    {
                        grade.CourseDescription = row["CourseDescription"].ToString();
                    }

                    if (grade.CourseShortDescription == "")
                    {
                        grade.CourseShortDescription = row["CourseShortDescription"].ToString();
                    }

                    if (grade.GradeValueDescription == "")
                    {
                        grade.GradeValueDescription = row["GradeValueDescription"].ToString();
                    }
                }

                grades.Add(grade);
            }

            return grades;
        }
    }
}
