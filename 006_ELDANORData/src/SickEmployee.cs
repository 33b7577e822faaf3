/*
 * Inserts one sick registration, tagged with the Sick_Employee_Systems row whose Description is
 * 'App' and with status 1.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace ELDANOR.Data.Controllers
{
    public class SickEmployee
    {
       /// <summary>
       /// Dates are sent as yyyy-MM-dd strings, so the time of day is dropped. A default(DateTime)
       /// endDate is stored as NULL. sli_id is a string but is bound as Int, so it must hold a
       /// number when the command runs.
       /// </summary>
       public static void CreateSick(DbConnection conn, string sli_id, DateTime startDate, DateTime endDate, string message, bool sickChild) {
            var cmd = conn.CreateCommand();
            cmd.CommandText = @"
INSERT INTO Sick_Employee_Registrations (sli_id, systems_id, startdate, message, enddate, status, sickchild)
VALUES (@SLI_ID, (SELECT TOP 1 id FROM Sick_Employee_Systems where[Description] = 'App'), @startDate, @message, @endDate, 1, @sickChild)
";
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@SLI_ID", Value = sli_id, SqlDbType = System.Data.SqlDbType.Int});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@startDate", Value = startDate.ToString("yyyy-MM-dd"), SqlDbType = System.Data.SqlDbType.DateTime});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@endDate", Value = endDate == default(DateTime) ? (object)DBNull.Value : endDate.ToString("yyyy-MM-dd"), SqlDbType = System.Data.SqlDbType.DateTime});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@message", Value = message, SqlDbType = System.Data.SqlDbType.NVarChar});
            cmd.Parameters.Add(new SqlParameter() {ParameterName = "@sickChild", Value = sickChild, SqlDbType = System.Data.SqlDbType.Bit});
            cmd.ExecuteNonQuery(); 
       }
    }
}
