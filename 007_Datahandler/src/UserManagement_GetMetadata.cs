/*
 * Runs the SP_Get_MetaDataNew procedure on a connection the caller supplies and maps each row of
 * its first result set to a Metadata object. The connection is not opened or disposed here, so the
 * caller owns its lifetime.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ELDANOR.Metadata;

namespace UserManagement
{
    public partial class UserManagement
    {
        public async Task<List<Metadata>> GetMetadataAsync(MetadataOptions Options, SqlConnection SQLDBConnection)
        {
            var cmd = new SqlCommand();
            // The procedure is invoked as a text batch, so the parameters bind by the @names in
            // the EXEC string.
            cmd.CommandText = "Exec SP_Get_MetaDataNew @MetadataProgram, @Username, @JoinValues, @Separator, @SQLSentence, @SQLAdminSentence, @SettingsID, @UseActivityID";
            cmd.Parameters.AddWithValue("MetadataProgram", Convert.ToInt32(Options.MetadataProgram));
            cmd.Parameters.AddWithValue("Username", Options.Username ?? "");
            // String.Format("{0}", ...) turns null into "" and a bool into "True" or "False", so
            // these three parameters always reach SQL as text.
            cmd.Parameters.AddWithValue("JoinValues", String.Format("{0}", Options.JoinValues));
            cmd.Parameters.AddWithValue("Separator", String.Format("{0}", Options.Separator));
            cmd.Parameters.AddWithValue("SQLSentence", Options.SQLSentence);
            cmd.Parameters.AddWithValue("SQLAdminSentence", Options.SQLAdminSentence);
            cmd.Parameters.AddWithValue("SettingsID", Options.SettingsID);
            cmd.Parameters.AddWithValue("UseActivityID", String.Format("{0}", Options.UseActivityID));
            cmd.Connection = SQLDBConnection;
            cmd.CommandType = CommandType.Text;
            cmd.CommandTimeout = CommandTimeOut;

            var TempDataset = new DataSet();
            var TempDa = new SqlDataAdapter(cmd);

            // SqlDataAdapter.Fill is synchronous, so it is moved to a thread-pool thread to keep
            // the await chain from blocking.
            await Task.Run(() => TempDa.Fill(TempDataset));

            // If no rows come back, an empty list is returned, never null.
            if (TempDataset.Tables[0].Rows.Count != 0)
            {
                var result = new List<Metadata>();
                foreach (DataRow row in TempDataset.Tables[0].Rows)
                {
                    // FoundInTable, Required and Upload are cast directly to bool and must not be
                    // NULL. Value and Template map NULL to null, and TemplateNumber maps NULL to
                    // 0.
                    var Metadata = new Metadata
                    {
                        DBField = row["DBField"].ToString(),
                        FoundInTable = (bool)row["FoundInTable"],
                        KeyName = row["KeyName"].ToString(),
                        ObjectName = row["ObjectName"].ToString(),
                        Required = (bool)row["Required"],
                        Upload = (bool)row["Upload"],
                        StaticTextPost = row["StaticTextPost"].ToString(),
                        StaticTextPre = row["StaticTextPre"].ToString(),
                        Value = row["Value"] == DBNull.Value ? null : row["Value"].ToString(),
                        Template = row["Template"] == DBNull.Value ? null : row["Template"].ToString(),
                        TemplateNumber = row["TemplateNumber"] == DBNull.Value ? 0 : (int)row["TemplateNumber"],
                    };
                    result.Add(Metadata);
                }
                return result;
            }
            return new List<Metadata>();
        }
    }
}
