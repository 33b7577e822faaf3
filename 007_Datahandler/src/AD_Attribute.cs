/*
 * Plain mutable holder of public fields; its strings default to empty rather than null, its flag
 * to false and its date to DateTime.MinValue.
 */
using System;

namespace UserManagement
{
    public class AD_Attribute
    {
        public string Name = "";
        public string Value = "";
        public string DBField = "";
        public bool Append = false;
        public DateTime DateTimeValue = DateTime.MinValue;
    }
}
