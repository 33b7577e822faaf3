/*
 * Parking providers, each with a display label and an AllowedLicenseType attribute tying it to a
 * single LicenseTypes value.
 */
using System.ComponentModel;
using ELDANOR.EnumAttributes;
using ELDANOR.Licenses;

namespace ELDANOR.Common
{
    public enum Parking
    {
        /// <summary>
        /// Values are implicit, from CityParking 0 to COPARK 4. The "City Parkering" label matches
        /// the label on ELDANORPrograms.CityParking.
        /// </summary>
        [Description("City Parkering")]
        [AllowedLicenseType(new LicenseTypes[] { LicenseTypes.CityParking })]
        CityParking,
        [Description("ParkZone Parkering")]
        [AllowedLicenseType(new LicenseTypes[] { LicenseTypes.ParkZone })]
        ParkZone,
        [Description("APCOA Parkering")]
        [AllowedLicenseType(new LicenseTypes[] { LicenseTypes.APCOA })]
        Apcoa,
        [Description("Q-Park")]
        [AllowedLicenseType(new LicenseTypes[] { LicenseTypes.QPark })]
        QPark,
        [Description("COPARK")]
        [AllowedLicenseType(new LicenseTypes[] { LicenseTypes.COPARK })]
        COPARK
    }
}
