/*
 * Holds a string for an enum member; Enumeration.GetStringValue reads it back and returns null
 * when the member has none.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }
}
