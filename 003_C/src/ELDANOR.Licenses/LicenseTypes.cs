/*
 * Names each license kind; no member sets a value, so each is numbered by position from 0, and
 * reordering renumbers them.
 */
namespace ELDANOR.Licenses
{
    public enum LicenseTypes
    {
        App_Basic,
        App_Absence,
        Absence,
        Student_Card,
        ParkZone,
        APCOA,
        CityParking,
        QPark,
        COPARK,
        UserInfo,
        SMS_Web,
        SMS_Alert,
        Reset_Password,
        Links,
        ExtendedMunicipalityAccess,
        Boss
    }
}
