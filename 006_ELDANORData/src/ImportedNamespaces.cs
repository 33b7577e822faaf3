// Namespaces that files import (Registration.cs, MessageHandler.cs) but from which no name is used.
namespace ELDANOR.Common.Log { }
namespace ELDANOR.Data.Controllers.Absence.Telephone { }
namespace ELDANOR.Data.Models.Activity { }
namespace ELDANOR.Data.Models.Authentication { }
