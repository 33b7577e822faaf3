/*
 * Maps a phone number to a username and domain by matching it against the PhoneNumber, MobilePhone
 * and InternalPhone columns of primary-template Students rows, with spaces removed. It returns a
 * Tuple whose Item1 is the username and Item2 is the domain, or two empty strings when nothing
 * matches.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;

namespace UserManagement
{
    partial class UserManagement
    {
        public async Task<Tuple<String, String>> GetUsernameAndDomainFromMobilePhoneNumber(String MobileNumber)
        {
            String UserName = "";
            String Domain = "";

            string CleanedMobileNumber = MobileNumber;
            // Several spellings are tried together. For example, "4512345678" is also tested as
            // "+4512345678", as "004512345678" and as the form that SMSStripLocalCountryCode
            // returns.
            string MobileNumberWithPlus = "+" + MobileNumber;
            string MobileNumberWith00 = "00" + MobileNumber;

            CleanedMobileNumber = SMSStripLocalCountryCode(CleanedMobileNumber, false);

            // REPLACE strips spaces only from the stored values. The input variants are compared
            // exactly as built.
            var SQLStr = @"
SELECT Distinct StudieNr As Username, UserDomain 
FROM Students 
Where 
(PrimaryTemplateNumber = TemplateNumber)
And ( 
(Replace(PhoneNumber, ' ', '') In (@MobileNumber, @CleanedMobileNumber, @MobileNumberWithPlus, @MobileNumberWith00)) 
Or (Replace(MobilePhone, ' ', '') In (@MobileNumber, @CleanedMobileNumber, @MobileNumberWithPlus, @MobileNumberWith00)) 
Or (Replace(InternalPhone, ' ', '') In (@MobileNumber, @CleanedMobileNumber, @MobileNumberWithPlus, @MobileNumberWith00)) 
) 
";

            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                var cmd = new SqlCommand(SQLStr, LocalSQLDBConnection);

                cmd.Parameters.AddWithValue("MobileNumber", MobileNumber ?? "");
                cmd.Parameters.AddWithValue("CleanedMobileNumber", CleanedMobileNumber ?? "");
                cmd.Parameters.AddWithValue("MobileNumberWithPlus", MobileNumberWithPlus);
                cmd.Parameters.AddWithValue("MobileNumberWith00", MobileNumberWith00);
                cmd.CommandTimeout = CommandTimeOut;

                var reader = await cmd.ExecuteReaderAsync();
                // Only the first row is read, and the query has no ORDER BY. If a number belongs
                // to several users, which one is returned is not fixed.
                if (reader.HasRows)
                {
                    reader.Read();
                    UserName = reader["UserName"].ToString();
                    Domain = reader["UserDomain"].ToString();
                }
                reader.Close();
            }

            return new Tuple<string,string>(UserName, Domain);

        }
    }
}
