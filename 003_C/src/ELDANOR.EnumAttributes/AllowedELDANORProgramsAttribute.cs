/*
 * Declares marker attributes that attach arrays of allowed programs, license types, user types,
 * admin systems or object types to a code element, plus a property attribute that describes a
 * database column. Each attribute only stores the array passed to its constructor in a property
 * that only the attribute itself can set. Deciding whether a value is allowed is left to whatever
 * code reads these attributes, such as the tags on the MenuType members in
 * ELDANOR_Common_Enums.cs.
 */
using System;
using ELDANOR.Common;
using ELDANOR.Licenses;

namespace ELDANOR.EnumAttributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class AllowedELDANORProgramsAttribute : Attribute
    {
        public ELDANORPrograms[] EldanorProgram { get; private set; }

        public AllowedELDANORProgramsAttribute(ELDANORPrograms[] eldanorProgram)
        {
            EldanorProgram = eldanorProgram;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AllowedLicenseTypeAttribute : Attribute
    {
        public LicenseTypes[] LicenseType { get; private set; }

        public AllowedLicenseTypeAttribute(LicenseTypes[] licenseType)
        {
            LicenseType = licenseType;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class AllowedUserTypesAttribute : Attribute
    {
        public UserTypes[] UserTypes { get; private set; }

        public AllowedUserTypesAttribute(UserTypes[] UserTypes)
        {
            this.UserTypes = UserTypes;
        }
    }


    /// <summary>
    /// With no AttributeUsage here, the .NET defaults apply: any target, at most one instance per
    /// element, and inherited by derived members.
    /// </summary>
    public class AllowedAdminSystemsAttribute : Attribute
    {
        public AdminSystems[] AdminSystem { get; private set; }

        public AllowedAdminSystemsAttribute(AdminSystems[] AdminSystem)
        {
            this.AdminSystem = AdminSystem;
        }
    }

    public class AllowedObjectTypesAttribute : Attribute
    {
        /// <summary>
        /// Despite its name, this property holds the ObjectTypes array that was passed to the
        /// constructor.
        /// </summary>
        public ObjectTypes[] AdminSystem { get; private set; }

        public AllowedObjectTypesAttribute(ObjectTypes[] AdminSystem)
        {
            this.AdminSystem = AdminSystem;
        }
    }


    /// <summary>
    /// AllowMultiple lets one property carry several DBField entries. Inherited keeps them visible
    /// on overriding properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class DBFieldAttribute : Attribute
    {
        public string FieldName { get; set; }

        public int FieldLength { get; set; }

        /// <summary>
        /// AllowNull reads as true unless a usage sets it explicitly.
        /// </summary>
        public bool AllowNull { get; set; } = true;
    }
}
