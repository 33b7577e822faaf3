/*
 * Settings models for generating usernames. A Setting holds an ID and a list of option keys paired
 * with string values, which keeps their order and lets a key repeat. The other classes describe
 * single settings: a database field, a substring, a replacement, or a replacement of
 * non-alphanumeric characters.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.UsernameGenerator.Options
{
    public class Setting
    {
        public int ID { get; set; }
        public List<KeyValuePair<Options, string>> Options { get; set; } = new List<KeyValuePair<Options, string>>();
    }

    public class DBField
    {
        public string Name { get; set; }
    }

    public class Substring
    {
        public int StartIndex { get; set; }
        public int Length { get; set; }
    }

    public class Replace
    {
        public string FindString { get; set; }
        public string ReplaceWith { get; set; }

        /// <summary>
        /// Both flags default to true when a Replace is built without setting them.
        /// </summary>
        public bool DBReplace { get; set; } = true;
        
        public bool IgnoreCase { get; set; } = true;
    }

    public class ReplaceAllNonAlphanumeric
    {
        public string ReplaceWith { get; set; }
    }
}
