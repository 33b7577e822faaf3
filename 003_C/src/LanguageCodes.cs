/*
 * Languages as Windows locale identifiers (LCIDs), in neutral and country-specific pairs, with
 * underscores where culture names use hyphens.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum LanguageCodes
    {
        [Description("English")]
        en = 9,
        /// <summary>
        /// 1033 is 0x0409: the low ten bits give 9, the en value, and the bits above give
        /// sublanguage 1. In the same way, da_DK's 1030 carries da's 6.
        /// </summary>
        [Description("English (United States)")]
        en_US = 1033,
        [Description("Danish")]
        da = 6,
        [Description("Danish (Denmark)")]
        da_DK = 1030,
        [Description("Norwegian")]
        no = 20,
        [Description("Norwegian, Bokmål (Norway)")]
        nb_NO = 1044,
        [Description("Faroese")]
        fo = 56,
        [Description("Faroese (Faroe Islands)")]
        fo_FO = 1080,
        [Description("Greenlandic (Greenland)")]
        kl_GL = 1135,
        [Description("English (Australia)")]
        en_AU = 3081,
        [Description("German")]
        de = 7,
        [Description("German (Germany)")]
        de_DE = 1031,
    }
}
