/*
 * Adds to AbsenceStatistics a student number read from the trailing parenthesised part of
 * Displayname.
 */
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Models
{
    public class SearchableItem : AbsenceStatistics
    {
        public string StudentNumber
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Displayname))
                    return "";

                // Example: "Name (12345)" gives "12345". With several groups only the last one
                // counts, and a name that does not end in ')' gives an empty string.
                if (Displayname.EndsWith(')') && Displayname.Contains('('))
                {
                    var start = Displayname.LastIndexOf('(') + 1;
                    return Displayname[start..^1].Trim();
                }

                return "";
            }
        }
    }
}
