// UserManagement's own small models, written from their callers (GetUserInformation, GetValueFromStudentsTable, GeneratePassword).
using System.Collections.Generic;
using System.Data;
using ELDANOR.Common;

namespace UserManagement
{
    /// <summary>
    /// Address and phone details of one user, all held as strings, AfgangsDato included.
    /// </summary>
    public class UserInformation
    {
        public string AfgangsDato { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Area { get; set; }
        public string Street { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhone { get; set; }
        public string InternalPhone { get; set; }
    }

    // One cached read of a Students column (GetValueFromStudentsTable).
    public class ValuesFromTable
    {
        /// <summary>
        /// The column, sort order, user type, criteria flag and template of one read, with the rows
        /// it returned in Values.
        /// </summary>
        public string Column { get; set; }
        public bool Ascending { get; set; }
        public UserTypes? UserType { get; set; }
        public bool UseStudents_Before_Criteria { get; set; }
        public string Template { get; set; }
        public IEnumerable<DataRow> Values { get; set; }
    }

    // The PasswordSettings columns of a template (see CreatePassword).
    public class PasswordOptions
    {
        /// <summary>
        /// Both lengths start at 8 and every count at 0; CreatePassword overwrites them all from
        /// the template.
        /// </summary>
        public int MinimumLength { get; set; } = 8;
        public int MaximumLength { get; set; } = 8;
        public int RequireUppercaseCount { get; set; }
        public int RequireLowercaseCount { get; set; }
        public int RequireDigitCount { get; set; }
        public int RequireNonAlphanumericCount { get; set; }
        /// <summary>
        /// Default sets: 26 capital and 26 small ASCII letters, 10 digits and 10 symbols.
        /// </summary>
        public string Uppercase { get; set; } = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public string Lowercase { get; set; } = "abcdefghijklmnopqrstuvwxyz";
        public string Digit { get; set; } = "0123456789";
        public string NonAlphanumeric { get; set; } = "!#%&*+-=?_";
        /// <summary>
        /// Built anew on each read, so a changed set shows at once; with the defaults it is 26 + 26
        /// + 10 + 10 = 72 characters.
        /// </summary>
        public string allChars => Uppercase + Lowercase + Digit + NonAlphanumeric;
    }
}
