/*
 * Groups one history item with lists of departments and educations. Both lists start null.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.SchoolInformation
{
    public class SchoolInformation
    {
        public HistoryItem History { get; set; }
        public List<DepartmentItem> Departments { get; set; }
        public List<EducationItem> Educations { get; set; }
    }
}
