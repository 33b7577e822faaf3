namespace AttendanceStatistics.Web.Extensions
{
    /// <summary>
    /// Helper class for absence percentage classification
    /// </summary>
    public static class AbsenceClassification
    {
        /// <summary>
        /// Thresholds are inclusive lower bounds in percent, checked from the highest down. For
        /// example, 15 gives "high" and 14.99 gives "medium". The follow-up grid badge compares
        /// against these same values.
        /// </summary>
        public const decimal CriticalThreshold = 20m;
        public const decimal HighThreshold = 15m;
        public const decimal MediumThreshold = 10m;

        /// <summary>
        /// Gets the CSS badge class based on absence percentage
        /// </summary>
        public static string GetBadgeClass(decimal percent)
        {
            if (percent >= CriticalThreshold) return "absence-badge critical";
            if (percent >= HighThreshold) return "absence-badge high";
            if (percent >= MediumThreshold) return "absence-badge medium";
            return "absence-badge low";
        }

        /// <summary>
        /// Gets the CSS badge class based on absence percentage (double overload)
        /// </summary>
        public static string GetBadgeClass(double percent) => GetBadgeClass((decimal)percent);

        /// <summary>
        /// Gets the heat color class based on percentage
        /// </summary>
        public static string GetHeatClass(decimal percent)
        {
            // Heat bands are fixed 20-point steps, separate from the absence thresholds. For
            // example, 79.9 gives "heat-high" and 80 gives "heat-critical".
            if (percent >= 80) return "heat-critical";
            if (percent >= 60) return "heat-high";
            if (percent >= 40) return "heat-medium";
            if (percent >= 20) return "heat-low";
            return "heat-minimal";
        }

        /// <summary>
        /// Gets the heat color class based on percentage (double overload)
        /// </summary>
        public static string GetHeatClass(this double percent) => GetHeatClass((decimal)percent);
    }
}
