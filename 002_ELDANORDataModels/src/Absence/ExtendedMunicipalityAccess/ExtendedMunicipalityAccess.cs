/*
 * Extended access data for a municipality view of a student: the current module, several dates and
 * the test status of each education module. The DateTime fields are non-nullable, so any date that
 * is never set reads DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence.ExtendedMunicipalityAccess
{
    public class ExtendedMunicipalityAccess
    {
        public string currentModule { get; set; }
        public string currentModuleLongName { get; set; }
        public DateTime DanishEducationRightEndDate { get; set; }
        public DateTime CalculatedLostDate { get; set; }
        public DateTime LostDate { get; set; }
        public DateTime ExpectedEndDate { get; set; }
        public DateTime CalculatedExpectedEndDate { get; set; }
        public DateTime SearchableCurriculumVitaeDate { get; set; }
        public DateTime IndependentUseOfJobLogDate { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add statuses or enumerate it without a null
        /// check.
        /// </summary>
        public List<DanishEducationModuleTestStatus> DanishEducationModuleTestStatus { get; set; } = new List<DanishEducationModuleTestStatus>();
    }

    /// <summary>
    /// One module's test result; IsTestPassed and TestStatus are separate fields, and nothing here
    /// keeps them in agreement.
    /// </summary>
    public class DanishEducationModuleTestStatus
    {
        public string ModuleName { get; set; }
        public DanishEducationTestType danishEducationTestType { get; set; }
        public bool IsTestPassed { get; set; }
        public string TestStatus { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
    }
}
