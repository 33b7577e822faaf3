/*
 * Note model whose defaults mark an unsaved note: id is -1, both dates are DateTime.MinValue and
 * every string is empty. Code in the parent namespace, such as CreateNoteCommand, resolves
 * AbsenceNote to the other class of that name, not this one, unless it imports this namespace.
 */
using System;
using ELDANOR.Common.Absence;

namespace ELDANOR.Data.Models.Absence.Ambiguous
{
    public class AbsenceNote
    {
        public DateTime CreateTime { get; set; } = DateTime.MinValue;
        public int id { get; set; } = -1;
        public bool IsVisibleForStudent { get; set; }
        public NoteType notetype { get; set; }
        public string note { get; set; } = "";
        public DateTime notedate { get; set; } = DateTime.MinValue;
        public string owner { get; set; } = "";
        public string ownerdomain { get; set; } = "";
        public string Skemabegivenhed_ID { get; set; } = "";
        public string SkemaBrikkerAdminServers_ID { get; set; } = "";
        public int SLI_ID { get; set; }
        public string userGroup { get; set; } = "";
    }
}
