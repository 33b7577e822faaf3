/*
 * Weekly bar chart data: each BarChartItem holds float totals for one week, identified by its
 * year, week number and first date.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    public class BarChartItem
    {
        public float Late { get; set; }
        public float Illegal { get; set; }
        public float Legal { get; set; }
        public float Total { get; set; }
        public float Present { get; set; }

        public int WeekNumber { get; set; }
        public int Year { get; set; }
        public DateTime FirstDate { get; set; }
    }

    /// <summary>
    /// Weeks is kept apart from Items, and nothing here checks that the two arrays line up.
    /// </summary>
    public class BarChartResult
    {
        public BarChartItem[] Items { get; set; }
        public int[] Weeks { get; set; }
    }
}
