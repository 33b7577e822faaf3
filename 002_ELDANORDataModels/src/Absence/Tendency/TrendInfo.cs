/*
 * A trend value and percent with a direction flag, all stored rather than derived.
 */
namespace ELDANOR.Data.Models.Absence.Tendency
{
    public class TrendInfo
    {
        public double Trend { get; set; }
        public double TrendPercent { get; set; }
        public bool IsIncreasing { get; set; }
    }
}
