/*
 * Names the programs and integration jobs other code refers to. AdminSystems attributes use
 * GetTimeTable, GetStudents, GetGrades, GetExams and MitIDErhverv from this list. Values are
 * implicit, from GetTimeTable 0 to ParkingAdmin 56, so appending keeps existing numbers while
 * inserting shifts all later ones.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum ELDANORPrograms
    {
        /// <summary>
        /// GetTimeTable is 0 and therefore the default of the type. The first four members are the
        /// data jobs that AdminSystems lists for each system.
        /// </summary>
        GetTimeTable,
        GetStudents,
        GetGrades,
        GetExams,
        Fronter,
        Moodle,
        Absence_WritebackCheck,
        LectioUpload,
        PasswordSync,
        ExportUserInfoToAdminSystemsLectio,
        ExportUserInfoToAdminSystems,
        Canvas,
        GoogleAppsDrives,
        GoogleAppsSites,
        ElearningForce,
        GetTimeTable_Attendance,
        Office365,
        Office365SharePoint,
        GoogleAppsClassrooms,
        Office365OneNoteClassNotebook,
        App,
        Web,
        BackEnd,
        Pro,
        Guardian,
        Apcoa,
        Parkzone,
        Axpoint,
        MoodleCohorts,
        SLI,
        UNISync,
        itslearning,
        Office365Teams,
        /// <summary>
        /// Description labels start here at CityParking (33). The members above have none, so the
        /// identifier is their only name.
        /// </summary>
        [Description("City Parkering")]
        CityParking,
        [Description("DocuNote")]
        DocuNote,
        [Description("edCom")]
        edCom,
        [Description("Skype")]
        Skype,
        [Description("Links")]
        Links,
        [Description("Bibliomatik")]
        Bibliomatik,
        /// <summary>
        /// TimeEdit is 39 here but 19 in AdminSystems, because the two enums share names, not
        /// numbers.
        /// </summary>
        [Description("TimeEdit")]
        TimeEdit,
        [Description("Boss")]
        Boss,
        [Description("Absence")]
        Absence,
        [Description("Safeticket")]
        Safeticket,
        [Description("StudyQuiz")]
        StudyQuiz,
        [Description("ReIndex")]
        ReIndex,
        [Description("Web TimeTable")]
        WebTimeTable,
        [Description("Export Pictures To AdminSystems")]
        ExportPicturesToAdminSystems,
        [Description("Export to esas")]
        esas,
        [Description("Active Directory")]
        ActiveDirectory,
        [Description("MitID Erhverv")]
        MitIDErhverv,
        [Description("Q-Park")]
        QPark,
        [Description("AddUser")]
        AddUser,
        [Description("Digital Post")]
        DigitalPost,
        [Description("itslearning courses")]
        itslearningCourses,
        [Description("COPARK")]
        COPARK,
        [Description("itslearning common key")]
        itslearning_CommonKey,
        [Description("Parking admin")]
        ParkingAdmin
    }
}
