/*
 * Object kinds, numbered implicitly from Employee 0 to SkemaBrikkerNewEntries 11.
 */
namespace ELDANOR.Common
{
    public enum ObjectTypes
    {
        Employee,
        Student,
        MultipleUser,
        GuestUser,
        Teacher,
        Room,
        Activity,
        Group,
        User,
        Course,
        Parent,
        SkemaBrikkerNewEntries
    }
}
