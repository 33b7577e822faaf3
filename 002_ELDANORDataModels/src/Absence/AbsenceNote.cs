/*
 * Holds one note on a student's absence; NoteType is a plain int here, while the Ambiguous
 * AbsenceNote and NewNote use a NoteType enum.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceNote
    {
        public DateTime NoteCreateTime { get; set; }
        public string NoteMessage { get; set; }
        public DateTime NoteDate { get; set; }
        public int NoteType { get; set; }
        public string NoteOwner { get; set; }
        public string NoteOwnerDomain { get; set; }
    }
}
