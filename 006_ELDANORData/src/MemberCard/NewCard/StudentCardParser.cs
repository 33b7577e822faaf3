/*
 * Builds a student's membership card from a layout returned by the injected ICardLayoutFetcher and
 * one SQL batch on the stored connection. GetStudentCard appends up to three SELECTs: name and end
 * dates, one row with a subquery per layout field, and the card ID column when no field already
 * covers it. It then reads the result tables in that order with a running index. ParseValue
 * formats each field value using the culture for the given LCID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;
using ELDANOR.Data.Models.MemberCard;

namespace ELDANOR.Data.Controllers.MemberCard.NewCard
{
    public class StudentCardParser : IStudentCardParser
    {
        private readonly ICardLayoutFetcher layoutFetcher;
        private readonly DbConnection DBconnection;
        public StudentCardParser(ICardLayoutFetcher layoutFetcher, DbConnection connection)
        {
            this.layoutFetcher = layoutFetcher;
            DBconnection = connection;
        }
        public Models.MemberCard.NewCard GetStudentCard(string username, int lcid)
        {
            var layout = layoutFetcher.FetchLayout(username);
            var cardIdColumnExists = true;
            var query = @"
--Declare @username nvarchar(100)  = ''
Declare @NullDate as datetime = Convert(datetime, '01-01-1900', 105)

Select
    Fornavne + ' ' + Efternavn as FullName,
    Max(Current_Education_EndDate) As Current_Education_EndDate,
    Max(Convert(datetime2, SLUTDATO, 105)) As MaxActivityEndDate

From Students
Where
Students.StudieNr = @username
Group By STUDIENR, Fornavne, Efternavn

";


            var fieldQuery = "";
            foreach (var field in layout.Fields)
            {
                // Each field becomes a subquery that returns the smallest non-empty value of its
                // column for the student, narrowed by the optional SQLCriteria and aliased by the
                // column name so it can be read back by name.
                fieldQuery += $@"
, (Select Top 1 {field.DbColumn}
From Students
Where
({field.DbColumn} Is Not Null)
And ({field.DbColumn} <> '')
{(string.IsNullOrWhiteSpace(field.SQLCriteria) ? "" : $"And ({field.SQLCriteria})")}
And StudieNr = @username
Order by {field.DbColumn}) As {field.DbColumn}
";
            }

            if (!string.IsNullOrWhiteSpace(fieldQuery))
            {
                // Substring(3) removes the leading line break and comma of the first subquery, so
                // the SELECT list starts with a column.
                query += @$"
Select {fieldQuery.Substring(3)}
";
            }

            // Inclusion is tested by substring: the card ID counts as present when any field's
            // DbColumn contains CardIdColumn.
            if (!string.IsNullOrWhiteSpace(layout.CardIdColumn) && layout.Fields.FirstOrDefault(x => x.DbColumn.Contains(layout.CardIdColumn)) == null)
            {
                // We will query for the field, because it is not included in the Fields above
                cardIdColumnExists = false;
                var field = new DbCardLayout.Field { DbColumn = layout.CardIdColumn! };
                query += @$"
Select Top 1 {field.DbColumn}
From Students
Where
({field.DbColumn} Is Not Null)
And ({field.DbColumn} <> '')
And StudieNr = @username
Order by {field.DbColumn}
";
            }

            var command = DBconnection.CreateCommand();
            command.CommandText = query;
            command.Parameters.Add(new SqlParameter("username", username));
            var dataSet = SqlHandler.FillDataSet(command);


            var currentIndex = 0;

            // No row in the first table means no Students row matched the username, and null is
            // returned.
            if (dataSet.Tables[currentIndex].Rows.Count == 0)
                return null;

            var generalDataRow = dataSet.Tables[currentIndex].Rows[0];
            currentIndex++;

            DataRow? fieldDataRow = null;
            DataRow? cardIdDataRow = null;
            // The field table exists only when the layout has fields, so currentIndex moves past
            // it only then.
            if (layout.Fields.Any())
            {
                fieldDataRow = dataSet.Tables[currentIndex].Rows[0];
                if (cardIdColumnExists)
                {
                    // They will be in the same dataTable as the other fields
                    cardIdDataRow = dataSet.Tables[currentIndex].Rows[0];
                }
                currentIndex++;
            }

            if (!string.IsNullOrWhiteSpace(layout.CardIdColumn) && !cardIdColumnExists && dataSet.Tables[currentIndex].Rows.Count > 0)
            {
                cardIdDataRow = dataSet.Tables[currentIndex].Rows[0];
            }

            // A layout without fields therefore yields null even when the student exists.
            if (fieldDataRow == null)
                return null;

            // The as DateTime? cast turns DBNull into null, so the education end date is used when
            // it is set and the latest activity end date otherwise.
            var expirationDate = generalDataRow["Current_Education_EndDate"] as DateTime? ?? // First get current student expiration
                                 generalDataRow["MaxActivityEndDate"] as DateTime?;       // Fallback, fetch expiration from the activity end dates

            var newCard = new Models.MemberCard.NewCard
            {
                ShowCardIdLabel = layout.ShowCardIdLabel,
                FullName = generalDataRow["FullName"].ToString()!,
                ExpirationDate = expirationDate,
            };

            if (!string.IsNullOrWhiteSpace(layout.CardIdColumn) && cardIdDataRow != null)
            {
                newCard.CardId = cardIdDataRow[layout.CardIdColumn].ToString()!;
            }

            var fields = new List<CardSection>();

            foreach (var field in layout.Fields)
            {
                // The header is the translation for the requested LCID, else the first stored
                // translation, else [MISSING] when there are none, because FirstOrDefault on an
                // empty dictionary gives a null Value.
                fields.Add(new CardSection
                {
                    Header = field.Translations.ContainsKey(lcid) ? field.Translations[lcid] : field.Translations.FirstOrDefault().Value ?? "[MISSING]",
                    Value = ParseValue(field.DbColumn, fieldDataRow[field.DbColumn], lcid)
                });
            }

            newCard.Fields = fields.ToArray();

            return newCard;
        }

        /// <summary>
        /// Formats one card value as text: null or DBNull gives an empty string, and an LCID that
        /// CultureInfo rejects falls back to the current culture.
        /// </summary>
        private static string ParseValue(string dbColumn, object? value, int lcid)
        {
            if (value == null || value == DBNull.Value)
                return "";

            var culture = CultureInfo.CurrentCulture;
            try
            {
                culture = new CultureInfo(lcid);
            }
            catch (Exception)
            {
            }

            // Edge case: Birthdays are stored without slashes in the db
            if (dbColumn.ToLower() == "birthday")
            {
                // A six-digit day-month-year value is shown as the culture's short date; if
                // parsing fails, the value falls through to the general cases below.
                if (DateTime.TryParseExact(value.ToString(), "ddMMyy", culture, DateTimeStyles.None, out var dob))
                {
                    return dob.ToString("d", culture);
                }
            }

            if (value is DateTime _dateTime)
            {
                // There is no way to determine if we actually want to show the time (easily)
                // So if it is midnight (hour:min:sec), we will exclude it
                // Otherwise, show it in the culture time
                if (_dateTime.Hour == 0 && _dateTime.Minute == 0 && _dateTime.Second == 0)
                {
                    return _dateTime.ToString("d", culture);
                }

                // Any time other than midnight, such as 14:30, is shown with the culture's "g"
                // pattern of short date plus time.
                return _dateTime.ToString("g", culture);
            }
            return value.ToString() ?? "";
        }
    }

}
