/*
 * ParkZone error codes in steps of ten, plus None 0 and Internal_Error 1000.
 */
namespace ELDANOR.Common
{
    public enum ParkZone_ErrorCodes
    {
        None = 0,
        IllegalClientKey = 10,
        Invalid_PermissionGroup = 20,
        Invalid_EndDate = 50,
        UserIDExecedLength = 60,
        Allready_Exists = 70,
        NotFound = 80,
        Internal_Error = 1000
    }
}
