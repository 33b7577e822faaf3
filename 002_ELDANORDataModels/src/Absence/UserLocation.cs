/*
 * A user's location together with their absence and minutes.
 */
namespace ELDANOR.Data.Models.Absence
{
    public class UserLocation
    {
        public double absence { get; set; }
        public string city { get; set; }
        public string fullName { get; set; }
        public double latitude { get; set; }
        public double longtitude { get; set; }
        public double minutes { get; set; }
        public int sli_id { get; set; }
        public string username { get; set; }
        public string zip { get; set; }

	    /// <summary>
	    /// Computed from absence and minutes: 30 out of 120 gives 25, and minutes of 0 or less
	    /// gives 0 rather than dividing by zero.
	    /// </summary>
	    public double AbsencePercentage { get {
          return minutes > 0 ? (absence / minutes) * 100 : 0;
        } }
    }
}
