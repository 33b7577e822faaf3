namespace ConsentModule.Managers
{
    // What the consent pages let a user do: Admin edits templates and options; ViewAll and Teacher see the
    // students' answers; Student gives consent. (ELDANOR.Common.Absence.AccessLevel has no ViewAll, and 004 has no ELDANOR reference.)
    public enum AccessLevel
    {
        Admin,
        ViewAll,
        Teacher,
        Student
    }

    public class UserAccessManager
    {
        public string Token { get; set; }
        public AccessLevel UserAccessLevel { get; set; } = AccessLevel.Admin;
    }
}
