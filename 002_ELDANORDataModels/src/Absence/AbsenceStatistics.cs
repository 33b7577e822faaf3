/*
 * Serializable flat record of a user's identity and status for absence statistics, keyed by Login
 * and SLI_ID; every string starts null.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    [Serializable]
    public class AbsenceStatistics
    {
	    public string Login { get; set; }
	    public int SLI_ID { get; set; }
	    public string Displayname { get; set; }
	    public string Type { get; set; }
	    public string Description { get; set; }
	    public string ShortDescription { get; set; }
	    public bool IsActive { get; set; }
	    public string Image { get; set; }
	    public string SSN { get; set; }
	    public string Version { get; set; }
    }
}
