/*
 * Reads contact data for a username from the Students table, with ActivitiesSMSPhoneNumbers as a
 * fallback. GetPhoneNumber returns one non-empty mobile number, or "" when there is none.
 * GetContactInfo runs a T-SQL batch that gathers phone, email and the SMS opt-out flag, and
 * returns a single row only if some lookup found data. Each method opens its own connection from
 * Connect2SQLServerNoErrorHandlingAsync and disposes it when finished.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Threading.Tasks;

namespace UserManagement
{
    public partial class UserManagement
    {
        public async Task<String> GetPhoneNumber(String UserName)
        {
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                String result = "";
                // TOP 1 has no ORDER BY here, so when a user has several rows with a mobile
                // number, which of them is returned is not fixed.
                var cmd = new SqlCommand("Select Top 1 MobilePhone From Students Where (IsNull(MobilePhone, '') <> '') And (StudieNr = @UserName)", LocalSQLDBConnection);

                cmd.Parameters.AddWithValue("UserName", UserName);
                cmd.CommandTimeout = CommandTimeOut;

                var reader = await cmd.ExecuteReaderAsync();
                if (reader.HasRows)
                {
                    reader.Read();
                    // The column is read as "Mobilephone" while the query selects MobilePhone.
                    // SqlDataReader falls back to a case-insensitive name match, so the lookup
                    // still finds it.
                    result = reader["Mobilephone"].ToString();
                }
                reader.Close();

                return result;
            }
        }

        public class ContactInfo
        {
            public String Email = "";
            public String PhoneNumber = "";
            /// <summary>
            /// DeniedSMS starts true, so a user for whom the batch returns no row is treated as not
            /// accepting SMS.
            /// </summary>
            public Boolean DeniedSMS = true;
        }

        public async Task<ContactInfo> GetContactInfo(String UserName)
        {
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                var result = new ContactInfo();

                var SearchSql = $@"
DECLARE @MobileNumber NvarChar(100) = ''
Declare @Email NvarChar(100) = ''
Declare @DeniedSMS bit = 'False'
Declare @UserName nVarChar(100) = '{UserName.Replace("'", "''")}'
Declare @counter int = 0

Select top 1 @MobileNumber = MobilePhone FROM Students where (PrimaryTemplateNumber = TemplateNumber) And (StudieNr = @UserName) And (IsNull(MobilePhone, '') <> '') Order by MobilePhone
Set @counter += @@ROWCOUNT

SELECT top 1 @Email = PrivateMail FROM Students where (PrimaryTemplateNumber = TemplateNumber) And (StudieNr = @UserName) And (IsNull(PrivateMail, '') <> '') Order by PrivateMail
Set @counter += @@ROWCOUNT

SELECT top 1 @DeniedSMS = NeverReceiveSMS FROM Students where (PrimaryTemplateNumber = TemplateNumber) And (StudieNr = @UserName)
Set @counter += @@ROWCOUNT

IF IsNull(@MobileNumber, '') = '' Or IsNull(@Email, '') = ''
Begin
    SELECT Top 1
    @MobileNumber = (Case When PhoneNumber = '' Then @MobileNumber Else PhoneNumber End)
    , @Email = (Case When Email = '' Then @Email Else Email End)
    , @DeniedSMS = NeverReceiveSMS 
    FROM ActivitiesSMSPhoneNumbers
    Where 
    (UserName = @UserName)

    Set @counter += @@ROWCOUNT
End

If (@MobileNumber Is Null)
	Set @MobileNumber = ''

If (@Email Is Null)
	Set @Email = ''

If (@DeniedSMS Is Null)
	Set @DeniedSMS = 'False'

If (@counter > 0)
Begin
	DECLARE @SQLStr NvarChar(4000) = 'Select ' + '''' + Replace(@MobileNumber, '''', '''''')  + '''' + ' As MobileNumber, ' + '''' + Replace(@Email, '''', '''''') + '''' + ' as Email, Convert(bit, ' + '''' + Convert(NvarChar, @DeniedSMS) + '''' + ') as DeniedSMS'
	Exec (@SQLStr)
End
";
                var cmd = new SqlCommand(SearchSql, LocalSQLDBConnection);

                cmd.CommandTimeout = CommandTimeOut;

                var reader = await cmd.ExecuteReaderAsync();
                if (reader.HasRows)
                {
                    reader.Read();
                    result = new ContactInfo
                    {
                        PhoneNumber = reader["MobileNumber"].ToString(),
                        Email = reader["Email"].ToString(),
                        DeniedSMS = (bool)reader["DeniedSMS"],
                    };
                }
                reader.Close();

                return result;
            }
        }
    }
}
