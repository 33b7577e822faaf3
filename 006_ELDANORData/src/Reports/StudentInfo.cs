/*
 * Plain field containers for the student and contact details a month report carries; the strings
 * start empty, while the arrays and categorycode start null.
 */
namespace ELDANOR.Data.Controllers.Reports
{
    public class StudentInfo
    {
        public string Username = "";
        public string fullName = "";
        public int SLI_ID;
        public string ssn = "";
        public string[] activites;
        public string[] activityTypes;
        public string categorycode;
    }

    public class ContactPersonInfo
    {
        public string municipalCode = "";
        public string contactFullName = "";
    }
}
