/*
 * One breadcrumb entry for the statistics pages; both strings start empty, so they are not null by
 * default.
 */
using System;

namespace ELDANOR.Data.Models.Absence
{
    [Serializable]
    public class AbsenceStatBreadCrumb
    {
	    public string PageName { get; set; } = "";
	    public string URL { get; set; } = "";
    }
}
