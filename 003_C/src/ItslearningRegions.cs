/*
 * itslearning regions, numbered implicitly 0 to 2, with Description holding each display name.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum ItslearningRegions
    {
        [Description("Production USIT")]
        ProductionUSIT,

        [Description("Production Amazon US1")]
        ProductionAmazonUS1,

        [Description("Production Amazon EU1")]
        ProductionAmazonEU1

    }
}
