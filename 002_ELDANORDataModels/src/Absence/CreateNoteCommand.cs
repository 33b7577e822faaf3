/*
 * Request to create a note for a student on timetable items; Note resolves to the AbsenceNote in
 * this namespace.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence
{
    public class CreateNoteCommand
    {
        public List<TimetableItem> TimetableItems { get; set; }
        public AbsenceNote Note { get; set; }
        public string SliId { get; set; }
    }
}
