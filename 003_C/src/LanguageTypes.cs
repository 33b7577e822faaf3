/*
 * Selectable languages with labels: indices 0 to 5, then three larger values.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum LanguageTypes
    {
        [Description("Danish")]
        da_DK = 0,

        [Description("English")]
        en = 1,

        [Description("Norsk")]
        no = 2,

        [Description("faroe islands")]
        fo_FO = 3,

        [Description("Greenland")]
        kl_GL = 4,
        [Description("German")]
        de_DE = 5,

        /// <summary>
        /// en_AU is 3081, as in LanguageCodes, but da_DK is 0 here against 1030 there, so casting
        /// between the enums mislabels languages.
        /// </summary>
        [Description("Australia")]
        en_AU = 3081,

        [Description("English (UK)")]
        en_GB = 2057,

        [Description("None")]
        None = 1000000
    }
}
