/*
 * Resolves a column value for a user from Students or Students_Before_Criteria, and also reads
 * address and phone details. GetValueFromStudentsTable first handles cases that need no database
 * work: it returns the username itself or the given administrative ID. Otherwise it loads every
 * non-empty value of the column into the valuesFromTable cache under an async lock, keyed by
 * column, user type, sort order, table choice and template. Later calls with the same key search
 * that cached DataTable in memory instead of querying again. GetUserInformation runs directly on
 * the shared SQLDBConnection and merges all matching rows into one UserInformation.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ELDANOR.Common;

namespace UserManagement
{
    public partial class UserManagement
    {
        public async Task<String> GetValueFromStudentsTable(String UserName, string Column, UserTypes? UserType = null, bool Ascending=true, bool UseStudents_Before_Criteria = false, String IDFromAdministrativeSystem="", String Template="", bool ThrowException = true)
        {
            if(String.IsNullOrWhiteSpace(UserName))
            {
                throw new Exception("Username can not be empty or blank");
            }
            // In the criteria table, "<Not Used>" turns into a StudieNr lookup. In that table the
            // user is keyed by CPR, so StudieNr is a real value to fetch and not the username
            // itself.
            if (Column=="<Not Used>" & UseStudents_Before_Criteria)
            {
                Column = "StudieNr";
            }
            // Without the criteria table, asking for StudieNr, a blank column or "<Not Used>" just
            // echoes UserName.
            if (Column == "<Not Used>" || String.IsNullOrWhiteSpace(Column) || (Column.Equals("StudieNr", StringComparison.OrdinalIgnoreCase) && UseStudents_Before_Criteria == false))
            {
                return UserName;
            }
            else if(Column == "IDFromAdministrativeSystem" && String.IsNullOrWhiteSpace(IDFromAdministrativeSystem) == false)
            {
                return IDFromAdministrativeSystem;
            }
            else
            {
                // A null UserType matches a cached entry of any user type, while a given UserType
                // must match exactly. The first lookup runs without the lock for speed.
                ValuesFromTable ValuesFromTable = valuesFromTable.FirstOrDefault(x => x.Column == Column && 
                (UserType == null || x.UserType == UserType) && 
                x.Ascending == Ascending && x.UseStudents_Before_Criteria == UseStudents_Before_Criteria &&
                x.Template == Template
                );

                if(ValuesFromTable == null)
                {
                    await GetValueFromStudentsTableAsyncLock.WaitAsync();
                    try
                    {
                        // The cache is checked again inside the lock because another caller may
                        // have filled it while this one waited. Without this check the table could
                        // be loaded and added twice.
                        ValuesFromTable = valuesFromTable.FirstOrDefault(x => x.Column == Column &&
                        (UserType == null || x.UserType == UserType) &&
                        x.Ascending == Ascending && x.UseStudents_Before_Criteria == UseStudents_Before_Criteria &&
                        x.Template == Template
                        );

                        if (ValuesFromTable == null)
                        {
                            // The key column is CPR for the criteria table and StudieNr otherwise.
                            // Distinct with OrdinalIgnoreCase stops a column that is the key
                            // itself from being selected twice.
                            List<String> Tables = new List<string>{Column??"",UseStudents_Before_Criteria?"CPR":"StudieNr"};

                            var SqlCommand = new SqlCommand(@"
SELECT Distinct " + String.Join(", ", Tables.Distinct(StringComparer.OrdinalIgnoreCase).Select(x => QuoteColumnName(x))) + @"
From " + (UseStudents_Before_Criteria ? "Students_Before_Criteria" : "Students") + @"
Where
(IsNull(" + QuoteColumnName(Column) + @", '') <> '')
" + (UserType == null ? "" : String.Format("And (UserTypes_ID = {0})", (int)UserType)) + @"
" + (String.IsNullOrWhiteSpace(Template) ? "" : "And (Template = '" + Template.Replace("'", "''") + "')") + @"
Order by " + QuoteColumnName(Column) + (Ascending == true ? "" : " Desc") + @"
", SQLDBConnection);

                            SqlCommand.CommandTimeout = CommandTimeOut;
                            var TempDataset = new DataSet();
                            var da = new SqlDataAdapter(SqlCommand);

                            await Task.Run(() => da.Fill(TempDataset));

                            ValuesFromTable = new ValuesFromTable
                            {
                                Column = Column,
                                Ascending = Ascending,
                                UserType = UserType,
                                UseStudents_Before_Criteria = UseStudents_Before_Criteria,
                                Template = Template,
                                Values = TempDataset.Tables[0].AsEnumerable(),
                            };
                            valuesFromTable.Add(ValuesFromTable);
                        }
                    }
                    finally
                    {
                        GetValueFromStudentsTableAsyncLock.Release();
                    }
                }
                    
                // The key column is compared with UserName ignoring case. For example, with the
                // criteria table and Column "StudieNr", a CPR passed as UserName returns that
                // person's StudieNr.
                DataRow FoundRow = ValuesFromTable.Values.FirstOrDefault(x => x[ValuesFromTable.UseStudents_Before_Criteria ? "CPR" : "StudieNr"].ToString().Equals(UserName, StringComparison.OrdinalIgnoreCase));
                if(FoundRow == null)
                {
                    // With ThrowException false, a missing user yields "" instead of an
                    // ELDANORException.
                    if (ThrowException)
                    {
                        throw new ELDANOR.ELDANORException("No data found in " + (ValuesFromTable.UseStudents_Before_Criteria == false ? "Students" : "Students_Before_Criteria") + " table. Column: " + ValuesFromTable.Column, ELDANOR.ELDANORExceptionCode.ELDANOR_DataHandler);
                    }
                    else
                    {
                        return "";
                    }
                }

                return FoundRow[ValuesFromTable.Column].ToString();
            }
        }

        private static String QuoteColumnName(String Name)
        {
            // Wraps a name in brackets and doubles any closing bracket, so "a]b" becomes "[a]]b]".
            // A null name becomes "[]".
            return "[" + (Name ?? "").Replace("]", "]]") + "]";
        }

        public async Task<UserInformation> GetUserInformation(String UserName, UserTypes UserType)
        {
            var result = new UserInformation();

            // UserType is inlined as its integer value. All matching rows are read because a user
            // can have several rows.
            var cmd = new SqlCommand($"Select Distinct AfgangsDato, City, PostNummer, Sted, Adresse, PhoneNumber, MobilePhone, InternalPhone, AlternateEmail From Students Where (UserTypes_ID = {(int)UserType}) And (StudieNr = @UserName)", SQLDBConnection);
            cmd.Parameters.AddWithValue("UserName", UserName ?? "");
            cmd.CommandTimeout = CommandTimeOut;

            var reader = await cmd.ExecuteReaderAsync();
            while (reader.Read())
            {
                // Each field keeps the first non-null, non-blank value across the rows. A later
                // row only fills fields that earlier rows left empty.
                if (string.IsNullOrWhiteSpace(result.AfgangsDato) && reader["AfgangsDato"] != DBNull.Value)
                {
                    result.AfgangsDato = reader["AfgangsDato"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.City) && reader["City"] != DBNull.Value)
                {
                    result.City = reader["City"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.PostalCode) && reader["PostNummer"] != DBNull.Value)
                {
                    result.PostalCode = reader["PostNummer"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.Area) && reader["Sted"] != DBNull.Value)
                {
                    result.Area = reader["Sted"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.Street) && reader["Adresse"] != DBNull.Value)
                {
                    result.Street = reader["Adresse"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.PhoneNumber) && reader["PhoneNumber"] != DBNull.Value)
                {
                    result.PhoneNumber = reader["PhoneNumber"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.MobilePhone) && reader["MobilePhone"] != DBNull.Value)
                {
                    result.MobilePhone = reader["MobilePhone"].ToString();
                }
                if (string.IsNullOrWhiteSpace(result.InternalPhone) && reader["InternalPhone"] != DBNull.Value)
                {
                    result.InternalPhone = reader["InternalPhone"].ToString();
                }
            }
            reader.Close();
            return result;
        }
    }
}
