/*
 * One warning report entry, held as public fields. SentDate is a DateTimeOffset, so it keeps its
 * UTC offset.
 */
using System;
using ELDANOR.Common.SMS;
namespace ELDANOR.Data.Models.WarningReports
{
    public class WarningReportEntry
    {
        public int SLI_ID;
        public string FullName;
        public AbsenceWarningReportEntryID EntryID;
        public DateTimeOffset SentDate;
        public EntryTypes entryType;
    }
}
