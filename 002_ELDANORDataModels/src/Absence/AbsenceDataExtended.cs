/*
 * Adds nullable date and age fields to AbsenceData; Birthday alone is non-nullable, so it reads
 * DateTime.MinValue when never set.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceDataExtended : AbsenceData
    {
        public DateTime? Accept { get; set; }
        public int? Age { get; set; }
        public DateTime? Bekymringsbrev { get; set; }
        public DateTime Birthday { get; set; }
        public DateTime? F1 { get; set; }
        public DateTime? F2 { get; set; }
        public DateTime? Handlingsplan { get; set; }
        public DateTime? SchoolCommunityHome { get; set; }
    }
}
