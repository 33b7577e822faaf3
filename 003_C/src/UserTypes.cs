/*
 * User kinds numbered implicitly 0 to 7; AdminSystems attributes reference these members.
 */
namespace ELDANOR.Common
{
    public enum UserTypes
    {
        Employee,

        Student,

        MultipleUser,

        GuestUser,

        Observer,

        Parent,

        Teacher,

        Unknown
    }
}
