/*
 * Extends the core user variables with a list of active schema entries.
 */
using System.Collections.Generic;

namespace ELDANOR.Data.Models.App
{
    public class UserVariablesApp : UserVariablesCore
    {
        public List<SchemaActive> SchemaActive { get; set; }
    }
}
