/*
 * Holds one student's absence totals in minutes and derives an absence percentage from them.
 */
using System.Text.Json.Serialization;

namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceData
    {
        public int SLI_ID { get; set; }
        public string name { get; set; }
        public string login { get; set; }
        public int TotalMinutes { get; set; }
        public int Late { get; set; }
        public int Legal { get; set; }
        public int Illegal { get; set; }
        public int Present { get; set; }
        public int Trend { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Left out of JSON and recomputed on each read. Returns 0 when TotalMinutes is zero or
        /// negative, which also avoids dividing by zero.
        /// </summary>
        [JsonIgnore]
        public decimal AbsencePercent
        {
            get
            {
                if (this.TotalMinutes <= 0)
                {
                    return 0m;
                }
                int attended = System.Math.Min(this.Present, this.TotalMinutes);
                // Decimal arithmetic keeps the fraction: 90 total and 60 present gives 30 * 100 /
                // 90 = 33.33... Presence is capped at the total, so the result never drops below
                // 0.
                return (decimal)(this.TotalMinutes - attended) * 100 / this.TotalMinutes;
            }
        }

        public string reason { get; set; }
        public bool ActiveOnActivity { get; set; }
        public bool hasNotes { get; set; }
    }
}
