/*
 * Deletes rows older than 180 days from the remove-log table of one program, choosing the table
 * name with a fixed switch. The two itslearning values share one table.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ELDANOR.Common;

namespace UserManagement
{
    public partial class UserManagement
    {
        public async Task CleanUpRemoveLog(ELDANORPrograms ELDANORProgram)
        {
            string TableName = "";
            // A program value that has no case leaves TableName empty. The DELETE text then has no
            // table name, and the command fails on the server.
            switch (ELDANORProgram)
            {
                case ELDANORPrograms.GoogleAppsDrives: TableName = "GoogleApps_DriveRemoveLog"; break;
                case ELDANORPrograms.GoogleAppsSites: TableName = "GoogleApps_SitesRemoveLog"; break;
                case ELDANORPrograms.GoogleAppsClassrooms: TableName = "GoogleApps_ClassroomRemoveLog"; break;
                case ELDANORPrograms.Moodle: TableName = "Moodle_RemoveLog"; break;
                case ELDANORPrograms.MoodleCohorts: TableName = "Moodle_CohortsRemoveLog"; break;
                case ELDANORPrograms.Canvas: TableName = "Canvas_RemoveLog"; break;
                case ELDANORPrograms.Office365SharePoint: TableName = "Office365SharePoint_RemoveLog"; break;
                case ELDANORPrograms.Office365OneNoteClassNotebook: TableName = "Office365OneNoteClassNotebook_RemoveLog"; break;
                case ELDANORPrograms.itslearning: 
                case ELDANORPrograms.itslearning_CommonKey: TableName = "itslearning_RemoveLog"; break;
                case ELDANORPrograms.Office365Teams: TableName = "Office365Teams_RemoveLog"; break;
            }
            // GetDate() - 180 subtracts 180 days from the server clock. A row with a WhenRemoved
            // of 181 days ago is deleted, and one from 179 days ago stays.
            await new SqlCommand("Delete " + TableName + " Where (WhenRemoved < GetDate() - 180)", SQLDBConnection) {CommandTimeout = CommandTimeOut}.ExecuteNonQueryAsync();
        }
    }
}
