/*
 * One grade record; DueDate and FormattedDueDate are stored separately, so changing one does not
 * update the other. GradeValue is a string, not a number.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class Grades
    {
        public int Id { get; set; }
        public DateTime DueDate { get; set; }
        public string FormattedDueDate { get; set; }
        public string EvaluationFormDescription { get; set; }
        public string EducationDescription { get; set; }
        public string CourseDescription { get; set; }
        public string CourseLevel { get; set; }
        public string GradeValue { get; set; }
        public string GradeType { get; set; }
        public string GradeTypeDescription { get; set; }
    }
}
