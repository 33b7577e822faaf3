/*
 * Holds the absence module's display and access settings: which absence kinds to show, their
 * labels and colours, how many days back or forward may be viewed, the report interval, the card
 * and grade options and a page list.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Absence
{
    using static ELDANOR.Common.App;

    public class AbsenceSettings
    {
        public bool AbsenceShowLegal { get; set; }
        public bool AbsenceShowIllegal { get; set; }
        public bool AbsenceShowLate { get; set; }
        public int DaysBack { get; set; }
        public int TooLate { get; set; }
        public string PresentLabel { get; set; }
        public string LateLabel { get; set; }
        public string LegalLabel { get; set; }
        public string IllegalLabel { get; set; }
        /// <summary>
        /// The four colour strings default to empty, while the four labels above have no default
        /// and start null.
        /// </summary>
        public string AbsenceColorPresent { get; set; } = "";
        public string AbsenceColorLate { get; set; } = "";
        public string AbsenceColorLegal { get; set; } = "";
        public string AbsenceColorIllegal { get; set; } = "";
        /// <summary>
        /// StudentReasonDaysBack defaults to 7, while DaysBack, ViewAccessDaysBack and
        /// ViewAccessDaysForward start at 0.
        /// </summary>
        public int StudentReasonDaysBack { get; set; } = 7;
        /// <summary>
        /// This field was replaced with AllowStudentsReason, as it now regards both app and classic client.
        /// </summary>
        [System.Obsolete("Use AllowStudentsReason instead.")]
        public bool ShowAbsenceReason { get; set; }
        public bool AllowStudentsReason { get; set; }
        public bool ShowPercentOnStudentStat { get; set; }
        /// <summary>
        /// Activity and course are shown unless switched off. Every other bool here starts false.
        /// </summary>
        public bool ShowActivity { get; set; } = true;
        public bool ShowCourse { get; set; } = true;
        /// <summary>
        /// ReportInterval is resolved through the using static import of ELDANOR.Common.App.
        /// </summary>
        public ReportInterval ReportInterval { get; set; }
        public bool UseCards { get; set; }

        /// <summary>
        /// Enables showing the grade in the absence list along with the Activity
        /// </summary>
        public bool ShowGrades { get; set; }
        
        public int ViewAccessDaysBack { get; set; }
        
        public int ViewAccessDaysForward { get; set; }

        public bool ShowAdminTeacherNotes { get; set; }

        public List<AbsencePage> Pages { get; set; }
    }
}
