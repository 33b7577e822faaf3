/*
 * Phone platform kinds, where Unspecified 0 is the default of the type.
 */
namespace ELDANOR.Common
{
    public enum PhoneTypeClass
    {
        Unspecified = 0,
        Iphone = 1,
        Android = 2,
        WindowsPhone = 3
    }
}
