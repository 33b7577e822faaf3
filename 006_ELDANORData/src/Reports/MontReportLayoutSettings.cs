/*
 * Color settings for a month report: three fields default to GhostWhite, and only fullAbsColor
 * gets its own RGB value.
 */
using System.Drawing;

namespace ELDANOR.Data.Controllers.Reports
{
    public class MontReportLayoutSettings
    {
        public Color noLessonsColor = Color.GhostWhite;
        public Color noAbsColor = Color.GhostWhite;
        public Color someAbsColor = Color.GhostWhite;
        public Color fullAbsColor = Color.FromArgb(255, 205, 210);
    }
}
