/*
 * Serializable state for an absence statistics page: access flags, display switches,
 * calculation-period switches, CSS strings and DataSets for the headmaster and teacher panels.
 * Every DataSet and the breadcrumb list start empty rather than null, so callers can read tables
 * or add crumbs without a null check. By default the school-period calculation is on, only active
 * students are shown, the watermark is shown and the look-back is 30 days. Nothing in the class
 * stops more than one calculation switch or student filter from being on at once.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ELDANOR.Data.Models.Absence
{
    [Serializable]
    public class AbsenceStatNew
    {
	    public bool ActiveTeacher { get; set; }
	    public bool AdminAccess { get; set; }
	    public bool CalculateOnly4CurrentEducation { get; set; }
	    public bool CalculateOnly4CurrentSemester { get; set; }
	    public bool CalculateOnly4SchoolPeriod { get; set; } = true;
	    public bool CounselorAccess { get; set; }
	    /// <summary>
	    /// Convert.ToDateTime parses this string with the current culture, so which part is read as
	    /// the day and which as the month depends on the thread's culture settings.
	    /// </summary>
	    public DateTime d1stAbsenceDate { get; set; } = Convert.ToDateTime("01-07-2013");
	    public int DaysBack { get; set; } = 30;
	    public string DisplayName4Oldstudents { get; set; } = "Udmeldt";
	    public int Headmaster_MissingRegistration_Count { get; set; }
	    public DataSet Headmaster_Map_Dataset { get; set; } = new DataSet();
	    public DataSet Headmaster_MissingRegistration_Dataset { get; set; } = new DataSet();
	    public bool HeadMasterAccess { get; set; }
	    public string InactiveStyle { get; set; } = "color:red;";
	    public bool MonitoredStudents_Show { get; set; }
	    public DataSet MonitoredStudents_Dataset { get; set; } = new DataSet();
	    public DataSet MonitoredStudents_FullDataset { get; set; } = new DataSet();
	    public string NoteStyle { get; set; } = "fa fa-file-text-o";
	    public int PreviousEducationsDayback { get; set; } = 365;
	    public List<AbsenceStatBreadCrumb> BreadCrumb { get; set; } = new List<AbsenceStatBreadCrumb>();
	    public DateTime SemesterStart { get; set; } = Convert.ToDateTime("01-01-1900");
	    public bool ShowActiveAndOldStudents { get; set; }
	    /// <summary>
	    /// ShowOnlyActiveStudents defaults to true, while ShowAllStudents and
	    /// ShowActiveAndOldStudents default to false, so the active-only filter is the starting
	    /// state.
	    /// </summary>
	    public bool ShowOnlyActiveStudents { get; set; } = true;
	    public bool ShowWaterMark { get; set; } = true;
	    public bool ShowAllStudents { get; set; }
	    public bool Teacher_Activities_Show { get; set; }
	    public bool Teacher_Activities_ShowAll { get; set; }
	    public DataSet Teacher_Activities_Dataset { get; set; } = new DataSet();
	    public bool Teacher_AttendanceChart_Show { get; set; }
	    public bool Teacher_ContactStudents_Show { get; set; }
	    public DataSet Teacher_ContactStudents_Dataset { get; set; } = new DataSet();
	    public int Teacher_Courses_Count { get; set; }
	    public bool Teacher_Courses_Show { get; set; }
	    public bool Teacher_Courses_ShowAll { get; set; }
	    public DataSet Teacher_Courses_Dataset { get; set; } = new DataSet();
	    public bool Teacher_Info_Row_Show { get; set; }
	    public int Teacher_MissingRegistration_Count { get; set; }
	    public DataSet Teacher_MissingRegistration_Dataset { get; set; } = new DataSet();
	    public int Teacher_Student_Count { get; set; }
	    public bool Teacher_Students_ShowAll { get; set; }
	    public DataSet Teacher_Students_Dataset { get; set; } = new DataSet();
	    public DataSet Teacher_Students_Dataset_FullData { get; set; } = new DataSet();
	    /// <summary>
	    /// The default is the text of the CalculateOnly4SchoolPeriod property name, which matches
	    /// the period switch that defaults to true.
	    /// </summary>
	    public string TempCalculatePeriodName { get; set; } = "CalculateOnly4SchoolPeriod";
	    public bool TeacherAccess { get; set; }
	    public string TrendDownClass { get; set; } = "fa fa-arrow-down text-success";
	    public string TrendUpClass { get; set; } = "fa fa-arrow-up text-danger";
	    /// <summary>
	    /// Starts at -1 rather than 0, so a level that was never set differs from a level of zero.
	    /// </summary>
	    public decimal WaterMarkLevel { get; set; } = -1;
    }
}
