/*
 * A typed, language-specific keyword. Its default window, MinValue to MaxValue, covers all time
 * unless it is narrowed.
 */
using System;
using ELDANOR.Common;
using ELDANOR.Common.SickEmployee;

namespace ELDANOR.Data.Models.SickEmployee
{
    public class SickEmployeeKeyWord
    {
        public KeyWordTypes KeyWordType;
        public LanguageTypes Language;
        public string KeyWord = "";
        public DateTime StartTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MaxValue;
    }
}
