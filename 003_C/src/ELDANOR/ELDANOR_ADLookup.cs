/*
 * Groups Active Directory numeric constants as nested enums on an otherwise empty class. They
 * cover access-control entry types and flags, group type bits, and error codes for failed password
 * changes.
 */
namespace ELDANOR
{
    public class ActiveDirectory
    {

        public ActiveDirectory()
        {
        }

        public enum ADS
        {
            ADS_RIGHT_DS_CONTROL_ACCESS = 256,
            ADS_ACETYPE_ACCESS_ALLOWED = 0,
            ADS_ACETYPE_ACCESS_DENIED = 1,
            ADS_ACETYPE_ACCESS_ALLOWED_OBJECT = 5,
            ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6,
            ADS_ACEFLAG_INHERITED_ACE = 16,
            /// <summary>
            /// This flag has the same value, 1, as ADS_ACETYPE_ACCESS_DENIED, because the enum
            /// mixes ACE types and ACE flags. A value is only meaningful against the field it was
            /// read from.
            /// </summary>
            ADS_ACEFLAG_OBJECT_TYPE_PRESENT = 1,

            ADS_UF_ACCOUNTDISABLE = 2

        }

        public enum GroupType
        {
            GROUP_TYPE_BUILTIN_LOCAL_GROUP = 1,
            GROUP_TYPE_ACCOUNT_GROUP = 2,
            GROUP_TYPE_RESOURCE_GROUP = 4,
            GROUP_TYPE_UNIVERSAL_GROUP = 8,
            GROUP_TYPE_APP_BASIC_GROUP = 16,
            GROUP_TYPE_APP_QUERY_GROUP = 32,
            /// <summary>
            /// This is the sign bit. The two values below are it combined with 8 and with 2:
            /// -2147483648 + 8 = -2147483640 and -2147483648 + 2 = -2147483646.
            /// </summary>
            GROUP_TYPE_SECURITY_ENABLED = -2147483648,
            GROUP_TYPE_UNIVERSAL_SECURITY_GROUP = -2147483640,
            GROUP_TYPE_GLOBAL_SECURITY_GROUP = -2147483646
        }

        public enum PasswordErrors
        {
            PasswordDoesNotMeetRules = -2146233087,
            WrongOldPassword = -2147023570,
            NotFound = -2147016656,
            History = -2147016657
        }
    }
}
