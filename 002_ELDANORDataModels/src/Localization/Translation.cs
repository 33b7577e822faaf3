/*
 * Holds one culture's translation entries as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.Localization
{
    public class Translation
    {
        public string Culture { get; set; }
        public Dictionary<string, string> Entries { get; set; }
    }
}
