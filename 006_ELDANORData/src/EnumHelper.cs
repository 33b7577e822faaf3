/*
 * Filters enum values by the Allowed… attributes on their members, turns the remaining values into
 * an int-to-description dictionary, and looks up enum values by member name or XmlEnum name.
 * GetEnumsBasedOnAttributes sorts the caller's filter lists by runtime type. For each enum value
 * it reads the matching attribute lists through the private Get helpers and keeps the value when
 * every dimension passes. FillDictWithEnums chains that filter with GetEnumDescription. The
 * DBFieldAttribute lookups are separate reflection helpers for types and properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using ELDANOR.Common;
using ELDANOR.EnumAttributes;
using ELDANOR.Licenses;

namespace ELDANOR.Data.Controllers
{
    public class EnumHelper
    {
        /// <summary>
        /// lists may hold List&lt;UserTypes&gt;, List&lt;ELDANORPrograms&gt;,
        /// List&lt;LicenseTypes&gt;, List&lt;AdminSystems&gt; or List&lt;ObjectTypes&gt; in any
        /// order; nulls and objects of any other type are skipped, and a later list of the same
        /// type replaces an earlier one.
        /// </summary>
        public static List<Enum> GetEnumsBasedOnAttributes(Type enumType, params object[] lists)
        {
            var userTypesList = new List<UserTypes>();
            var eldanorProgramsList = new List<ELDANORPrograms>();
            var licenseTypesList = new List<LicenseTypes>();
            var adminSystemsList = new List<AdminSystems>();
            var objectTypesList = new List<ObjectTypes>();

            foreach (var list in lists)
            {
                if (list != null)
                {
                    // Matching uses the exact runtime type, so a subclass of List<T> or an array
                    // of the same element type is ignored.
                    if (list.GetType() == typeof(List<UserTypes>))
                    {
                        userTypesList = (List<UserTypes>)list;
                    } else if (list.GetType() == typeof(List<ELDANORPrograms>))
                    {
                        eldanorProgramsList = (List<ELDANORPrograms>)list;
                    } else if (list.GetType() == typeof(List<LicenseTypes>))
                    {
                        licenseTypesList = (List<LicenseTypes>)list;
                    } else if (list.GetType() == typeof(List<AdminSystems>))
                    {
                        adminSystemsList = (List<AdminSystems>)list;
                    } else if (list.GetType() == typeof(List<ObjectTypes>))
                    {
                        objectTypesList = (List<ObjectTypes>)list;
                    }
                }
            }

            var matchingEnums = new List<Enum>();

            foreach (Enum enumValue in Enum.GetValues(enumType))
            {
                // Only the user type, program and license lists decide this shortcut: when all
                // three are empty, every value is returned, even if admin system or object type
                // lists were given.
                if (userTypesList.Count == 0 && eldanorProgramsList.Count == 0 && licenseTypesList.Count == 0)
                {
                    matchingEnums.Add(enumValue);
                }
                else
                {
                    var typeUserTypes = new List<UserTypes>();
                    var typeEldanorPrograms = new List<ELDANORPrograms>();
                    var typeLicenseTypes = new List<LicenseTypes>();
                    var typeAdminSystems = new List<AdminSystems>();
                    var typeObjectTypes = new List<ObjectTypes>();
                    // Attributes are read only for dimensions the caller filtered on; an
                    // unfiltered dimension keeps an empty list and so passes its check below.
                    if (userTypesList.Count > 0)
                    {
                        typeUserTypes = GetUserTypes(enumValue);
                    }
                    if (eldanorProgramsList.Count > 0)
                    {
                        typeEldanorPrograms = GetEldanorPrograms(enumValue);
                    }
                    if (licenseTypesList.Count > 0)
                    {
                        typeLicenseTypes = GetLicenseTypes(enumValue);
                    }
                    if (adminSystemsList.Count > 0)
                    {
                        typeAdminSystems = GetAdminSystems(enumValue);
                    }
                    if (objectTypesList.Count > 0)
                    {
                        typeObjectTypes = GetObjectTypes(enumValue);
                    }
                    // A dimension passes when the value declares no allowed list for it, or when
                    // it shares at least one entry with the caller's list. Example: a value
                    // allowed for user types {A, B} passes a filter of {B, C} but fails a filter
                    // of {C}. All five must pass for the value to be kept.
                    if (typeUserTypes.Count == 0 || typeUserTypes.Intersect(userTypesList).Any())
                    {
                        if (typeEldanorPrograms.Count == 0 || typeEldanorPrograms.Intersect(eldanorProgramsList).Any())
                        {
                            if (typeLicenseTypes.Count == 0 || typeLicenseTypes.Intersect(licenseTypesList).Any())
                            {
                                if (typeAdminSystems.Count == 0 || typeAdminSystems.Intersect(adminSystemsList).Any())
                                {
                                    if (typeObjectTypes.Count == 0 || typeObjectTypes.Intersect(objectTypesList).Any())
                                    {
                                        matchingEnums.Add(enumValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return matchingEnums;
        }

        /// <summary>
        /// Each Get helper finds the enum member whose name equals the value's ToString, reads only
        /// the first attribute of its kind (inherited ones are not searched), and returns an empty
        /// list when the attribute is absent.
        /// </summary>
        private static List<LicenseTypes> GetLicenseTypes(Enum menuType)
        {
            var attribs = menuType.GetType()
                .GetMember(menuType.ToString())[0]
                .GetCustomAttributes(typeof(AllowedLicenseTypeAttribute), false);

            if (attribs.Length == 0)
            {
                return new List<LicenseTypes>();
            }

            return ((AllowedLicenseTypeAttribute)attribs[0])
                .LicenseType
                .ToList();
        }

        private static List<UserTypes> GetUserTypes(Enum menuType)
        {
            var attribs = menuType.GetType()
                .GetMember(menuType.ToString())[0]
                .GetCustomAttributes(typeof(AllowedUserTypesAttribute), false);

            if (attribs.Length == 0)
            {
                return new List<UserTypes>();
            }

            return ((AllowedUserTypesAttribute)attribs[0])
                .UserTypes
                .ToList();
        }

        private static List<ELDANORPrograms> GetEldanorPrograms(Enum menuType)
        {
            var attribs = menuType.GetType()
                .GetMember(menuType.ToString())[0]
                .GetCustomAttributes(typeof(AllowedELDANORProgramsAttribute), false);

            if (attribs.Length == 0)
            {
                return new List<ELDANORPrograms>();
            }

            return ((AllowedELDANORProgramsAttribute)attribs[0])
                .EldanorProgram
                .ToList();
        }

        private static List<AdminSystems> GetAdminSystems(Enum menuType)
        {
            var attribs = menuType.GetType()
                .GetMember(menuType.ToString())[0]
                .GetCustomAttributes(typeof(AllowedAdminSystemsAttribute), false);

            if (attribs.Length == 0)
            {
                return new List<AdminSystems>();
            }

            return ((AllowedAdminSystemsAttribute)attribs[0])
                .AdminSystem
                .ToList();
        }

        private static List<ObjectTypes> GetObjectTypes(Enum menuType)
        {
            var attribs = menuType.GetType()
                .GetMember(menuType.ToString())[0]
                .GetCustomAttributes(typeof(AllowedObjectTypesAttribute), false);

            if (attribs.Length == 0)
            {
                return new List<ObjectTypes>();
            }

            // AllowedObjectTypesAttribute exposes its list through a property named AdminSystem,
            // and that property is read here.
            return ((AllowedObjectTypesAttribute)attribs[0])
                .AdminSystem
                .ToList();
        }

        public static string GetEnumDescription(Enum EnumConstant)
        {
            // The field is found by the value's name, so the value must be a named member of its
            // enum.
            var fi = EnumConstant.GetType().GetField(EnumConstant.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length == 0)
            {
                return EnumConstant.ToString();
            }

            return attributes[0].Description;
        }

        /// <summary>
        /// Keys are the matching enum values converted to int, and values are their descriptions;
        /// Dictionary.Add throws ArgumentException if two returned members share the same numeric
        /// value.
        /// </summary>
        public static Dictionary<int, string> FillDictWithEnums(Type EnumType, params object[] lists)
        {
            var dict = new Dictionary<int, string>();
            var matchingEnums = GetEnumsBasedOnAttributes(EnumType, lists);
            foreach (var c in matchingEnums)
            {
                dict.Add(Convert.ToInt32(c), GetEnumDescription(c));
            }
            return dict;
        }

        /// <summary>
        /// Returns the enum member whose XmlEnumAttribute name equals attribVal with ordinal,
        /// case-sensitive comparison. Public fields are checked in reflection order and the first
        /// match wins.
        /// </summary>
        public static T GetEnumValueFromXmlAttrName<T>(string attribVal)
        {
            // The test compares the base type's full name, so T must be an enum type; any other T
            // throws before any search.
            if (typeof(T).BaseType.FullName.Equals("System.Enum"))
            {
                foreach (FieldInfo val in typeof(T).GetFields())
                {
                    foreach (object attr in val.GetCustomAttributes(typeof(System.Xml.Serialization.XmlEnumAttribute), false))
                    {
                        if ((attr as System.Xml.Serialization.XmlEnumAttribute).Name.Equals(attribVal))
                        {
                            return (T)val.GetValue(null);
                        }
                    }
                }
            }
            else
            {
                throw new ArgumentException("The supplied type is not an Enum.");
            }
            // Reached when no member has a matching XmlEnum name; the message includes the value
            // that was searched for.
            throw new ArgumentException("The supplied value was not found in the enums. Value = " + attribVal);
        }

        /// <summary>
        /// Same search as GetEnumValueFromXmlAttrName, but against the member's declared name,
        /// compared with ordinal, case-sensitive equality.
        /// </summary>
        public static T GetEnumValueFromAttrName<T>(string attribVal)
        {
            if (typeof(T).BaseType.FullName.Equals("System.Enum"))
            {
                foreach (FieldInfo val in typeof(T).GetFields())
                {
                    if (val.Name.Equals(attribVal))
                    {
                        return (T)val.GetValue(null);
                    }
                }
            }
            else
            {
                throw new ArgumentException("The supplied type is not an Enum.");
            }

            throw new ArgumentException("The supplied value was not found in the enums. Value = " + attribVal);
        }

        public static DBFieldAttribute GetDBFieldAttribute(Type type)
        {
            // Searches attributes including inherited ones and returns the first DBFieldAttribute,
            // or null when there is none; the PropertyInfo overload below works the same way.
            return type.GetCustomAttributes(true).FirstOrDefault(a => a is DBFieldAttribute) as DBFieldAttribute;
        }

        public static DBFieldAttribute GetDBFieldAttribute(PropertyInfo prop)
        {
            return prop.GetCustomAttributes(true).FirstOrDefault(a => a is DBFieldAttribute) as DBFieldAttribute;
        }
    }
}
