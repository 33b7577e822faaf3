/*
 * Student profile models for the absence views. StudentBase holds contact, guardian, company,
 * education and school-period data, and Student adds the DataSets behind the chart, note, grade,
 * SMS and registration panels. Most strings and every DataSet start empty, so they can be read
 * without null checks; ImageUrl and Student_Protocol_TimeTable have no initializer and start null.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ELDANOR.Data.Models.Absence
{
    /// <summary>
    /// Marked [Serializable] for binary serialization; the blank line before the class does not
    /// matter, and the attribute still applies to StudentBase.
    /// </summary>
    [Serializable]

    public class StudentBase
    {
	    public string Address { get; set; } = "";
	    public string BeawareNote { get; set; } = "";
	    public string City { get; set; } = "";
	    public string CompanyAddress { get; set; } = "";
	    public string CompanyCity { get; set; } = "";
	    public string CompanyContact_Displayname { get; set; } = "";
	    public string CompanyMail { get; set; } = "";
	    public string CompanyMobile { get; set; } = "";
	    public string CompanyName { get; set; } = "";
	    public string CompanyZip { get; set; } = "";
	    public string CurrentStudentLogin { get; set; } = "";
	    public string DisplayName { get; set; } = "";
	    public string Education { get; set; } = "";
	    public string Email { get; set; } = "";
	    public string Guardian1_DisplayName { get; set; } = "";
	    public string Guardian1_Phone { get; set; } = "";
	    public string Guardian2_DisplayName { get; set; } = "";
	    public string Guardian2_Phone { get; set; } = "";
	    public string InternshipCategoryCode { get; set; } = "";
	    public string Mobile { get; set; } = "";
	    public string Phone { get; set; } = "";
	    public string Place { get; set; } = "";
	    public string SchoolCommunityHomeDepartment { get; set; } = "";
	    public string SchoolCommunityHomeRoomNumber { get; set; } = "";
	    public string SSN { get; set; } = "";
	    public string Zipcode { get; set; } = "";
        public string ImageUrl { get; set; }

        /// <summary>
        /// Age, Birthday and the school-community-home dates are nullable and can be missing; the
        /// other DateTime members fall back to DateTime.MinValue when never set.
        /// </summary>
        public int? Age { get; set; }
        public bool CompanyFound { get; set; }
        public bool GuardianFound { get; set; }
        public DateTime? Birthday { get; set; }
        public bool SchoolCommunityHomeFound { get; set; }
        public int CurrentSLI_ID { get; set; }
        public DateTime EducationEndDate { get; set; }
        public DateTime EducationStartDate { get; set; }
        /// <summary>
        /// The coordinates are decimal here, while UserLocation uses double for its latitude and
        /// longtitude.
        /// </summary>
        public decimal GeoLat { get; set; }
        public decimal GeoLng { get; set; }
        public bool IsEducationActive { get; set; }
        public bool IsSchoolPeriodActive { get; set; }
        public DateTime? SchoolCommunityHomeStartdate { get; set; }
        public DateTime? SchoolCommunityHomeEnddate { get; set; }
        public DateTime SchoolPeriodStartDate { get; set; }
        public DateTime SchoolPeriodEndDate { get; set; }
        /// <summary>
        /// Defaults to 3 and is a double, so a fractional number of days can be stored.
        /// </summary>
        public double Student_Protocol_MaxDays { get; set; } = 3;
        public List<TimetableItem> Student_Protocol_TimeTable { get; set; }
        public DateTime? SearchableCV { get; set; }
        public DateTime? IndependentUseOfJobLog { get; set; }
    }

    /// <summary>
    /// Repeats [Serializable] because SerializableAttribute is not inherited; Student needs its own
    /// mark, and its base must be marked too for binary serialization to work.
    /// </summary>
    [Serializable]
    public class Student : StudentBase
    {
	    public DataSet Student_AbsenceBarChart_Dataset { get; set; } = new DataSet();
	    public DataSet Student_AbsenceTrend_Dataset { get; set; } = new DataSet();
	    /// <summary>
	    /// Starts at -1, so an unset count differs from a count of zero active activities.
	    /// </summary>
	    public int Student_ActiveActivities_Count { get; set; } = -1;
	    public DataSet Student_ActiveActivities_Dataset { get; set; } = new DataSet();
	    public DataSet Student_CourseActivityAbsence_Dataset { get; set; } = new DataSet();
	    public DataSet Student_FutureAbsenceChart_Dataset { get; set; } = new DataSet();
	    public DataSet Student_Grade_Dataset { get; set; } = new DataSet();
	    public DataSet Student_Notes_Dataset { get; set; } = new DataSet();
	    public DataSet Student_Registrations_Dataset { get; set; } = new DataSet();
	    public DataSet Student_SMS_Dataset { get; set; } = new DataSet();
	    public DataSet StudentHeatmap_Dataset { get; set; } = new DataSet();
    }
}
