/*
 * Note record with its owner, type, date and text, plus flags such as editable and currentOwner.
 * It declares two NoteType properties, notetype and type, and two visibility flags,
 * VisibleForStudent and isVisibleForStudent; each pair is independent, and nothing here copies one
 * value into the other.
 */
using System;
using ELDANOR.Common.Absence;

namespace ELDANOR.Data.Models.Absence
{
    public class NewNote
    {
        public int ID { get; set; }
        public string owner { get; set; }
        public string ownerdomain { get; set; }
        public string UserGroup { get; set; }
        public NoteType notetype { get; set; }
        public DateTime notedate { get; set; }
        public string text { get; set; }
        public bool VisibleForStudent { get; set; }
        public int SLI_ID { get; set; }

        public bool currentOwner { get; set; }
        public bool editable { get; set; }
        public string fullname { get; set; }
        public bool isELDANORNote { get; set; }
        public bool isVisibleForStudent { get; set; }
        public NoteType type { get; set; }
    }
}
