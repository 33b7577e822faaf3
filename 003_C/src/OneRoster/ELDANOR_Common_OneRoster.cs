/*
 * Lists the OneRoster grade codes in a HashSet so a grade string can be checked with Contains. The
 * set uses the default string comparer, so the check is case-sensitive: "kg" does not match "KG".
 */
using System.Collections.Generic;

namespace ELDANOR.Common.OneRoster
{
    public class Grades
    {
        public static ICollection<string> Members = new HashSet<string>()
            {
                "IT",
                "PR",
                "PK",
                "TK",
                "KG",
                "01",
                "02",
                "03",
                "04",
                "05",
                "06",
                "07",
                "08",
                "09",
                "10",
                "11",
                "12",
                "13",
                "PS",
                "UG",
                "Other"
            };


    }
}
