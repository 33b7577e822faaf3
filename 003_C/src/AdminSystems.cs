/*
 * Lists the user administration systems, each member pairing a Description display label with two
 * metadata lists. AllowedELDANORPrograms names which ELDANORPrograms jobs may draw on the system,
 * and AllowedUserTypes names which UserTypes it may supply. Attributes do nothing by themselves;
 * they take effect only where code reads them by reflection. Values are implicit, running from
 * None 0 to DigitalPost 40 in declaration order. Appending a member keeps every number, but
 * inserting or moving one renumbers all members after it.
 */
using System.ComponentModel;
using ELDANOR.EnumAttributes;
using ELDANOR.Licenses;

namespace ELDANOR.Common
{
    /// <summary>
    /// Defines the different userAdministrations
    /// </summary>
    public enum AdminSystems
    {
        /// <summary>
        /// None is value 0, the default of the type, and carries only a label, with no program or
        /// user type list.
        /// </summary>
        [Description("None")]
        None,

        /// <summary>
        /// SIS and Easy are the only members that list all four data programs: students, timetable,
        /// grades and exams.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable, ELDANORPrograms.GetGrades, ELDANORPrograms.GetExams })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("SIS")]
        SIS,

        /// <summary>
        /// Ludus and Lectio list grades alongside students and timetable, but not exams.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable, ELDANORPrograms.GetGrades })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Ludus")]
        Ludus,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable, ELDANORPrograms.GetGrades })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Lectio")]
        Lectio,

        /// <summary>
        /// TabulexTea (4) supplies student data only and is a separate member from Tabulex (25),
        /// which lists only the timetable.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("TabulexTea")]
        TabulexTea,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Maze")]
        Maze,

        /// <summary>
        /// The identifier has an underscore and the label shows "Active Directory". ELDANORPrograms
        /// has a separate member, ActiveDirectory, with no underscore.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Active Directory")]
        Active_Directory,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student,  UserTypes.Employee })]
        [Description("Cases21")]
        Cases21,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("First Class HumanEdge")]
        FirstClassHumanEdge,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("KMDElev")]
        KMDElev,

        /// <summary>
        /// The trailing comma inside the array initializer is legal and adds no element, so
        /// GetStudents is the only entry.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Microsoft Navision")]
        MicrosoftNavision,

        /// <summary>
        /// Employee-only. The identifier spells ø as oe, while the label keeps "NemBørn".
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
        [Description("NemBørn")]
        NemBoern,

        /// <summary>
        /// Student-only, as are CampusNexus and esas.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
        [Description("Stads")]
        Stads,

        /// <summary>
        /// Lists programs but has no AllowedUserTypes attribute, unlike the student-and-employee
        /// systems around it.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [Description("EduMate")]
        EduMate,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Synergetic")]
        Synergetic,

        /// <summary>
        /// The timetable-only systems are Scyllabus, TimeEdit, WebUntis, Tabulex and Untis, and
        /// none of them carries an AllowedUserTypes list.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetTimeTable })]
        [Description("Scyllabus")]
        Scyllabus,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("SEQTA")]
        SEQTA,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("UDDATA")]
        UDDATA,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
        [Description("CampusNexus")]
        CampusNexus,

        /// <summary>
        /// TimeEdit is 19 here, while ELDANORPrograms.TimeEdit is 39, so the two same-named members
        /// cannot be swapped as numbers.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetTimeTable })]
        [Description("TimeEdit")]
        TimeEdit,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetTimeTable })]
        [Description("WebUntis")]
        WebUntis,

        /// <summary>
        /// Student-only and lists grades. The lowercase name also appears as ELDANORPrograms.esas,
        /// a separate member with value 47.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetGrades })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student })]
        [Description("esas")]
        esas,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("ITReg")]
        ITReg,

        /// <summary>
        /// Employee-only, as are NemBoern, KMD_Delta and ELDANOREnterprise.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
        [Description("ELDANOR Professional")]
        ELDANORProfessional,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("UNILogin")]
        UNILogin,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetTimeTable })]
        [Description("Tabulex")]
        Tabulex,

        /// <summary>
        /// TimaGlasid supplies students and timetable for both students and employees.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable})]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("TimaGlasid")]
        TimaGlasid,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("SYSIS")]
        SYSIS,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
        [Description("KMD Delta")]
        KMD_Delta,

        /// <summary>
        /// Together with SIS, Easy is one of only two members that list GetExams.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable, ELDANORPrograms.GetGrades, ELDANORPrograms.GetExams })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Easy")]
        Easy,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("KMD Studica")]
        KMDStudica,

        /// <summary>
        /// GuestUsers allows only GuestUser, and MultipleUsers below allows only MultipleUser.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.GuestUser })]
        [Description("Guest users")]
        GuestUsers,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.MultipleUser})]
        [Description("Multiple users")]
        MultipleUsers,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Employee })]
        [Description("ELDANOR Enterprise")]
        ELDANOREnterprise,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("ASV - Amtliche Schulverwaltung")]
        ASV,

        /// <summary>
        /// Untis (35) and WebUntis (20) are separate members, and both are timetable-only.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetTimeTable })]
        [Description("Untis")]
        Untis,

        /// <summary>
        /// This is the only program list naming something other than the four data jobs: it names
        /// ELDANORPrograms.MitIDErhverv, with no user types.
        /// </summary>
        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.MitIDErhverv })]
        [Description("MitID Erhverv")]
        MitIDErhverv,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("Arcanic")]
        Arcanic,

        /// <summary>
        /// Scrive, DigitalPost and None carry only a label, with no program or user type list.
        /// </summary>
        [Description("Scrive")]
        Scrive,

        [AllowedELDANORPrograms(new ELDANORPrograms[] { ELDANORPrograms.GetStudents, ELDANORPrograms.GetTimeTable })]
        [AllowedUserTypes(new UserTypes[] { UserTypes.Student, UserTypes.Employee })]
        [Description("FGU Fguplaner")]
        Fguplaner,

        /// <summary>
        /// DigitalPost is the last member, at value 40, so members added after it leave existing
        /// values unchanged.
        /// </summary>
        [Description("Digital Post")]
        DigitalPost
    }
}
