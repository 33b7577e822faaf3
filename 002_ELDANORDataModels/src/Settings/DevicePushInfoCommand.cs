/*
 * Carries a device's ID, its token and its operating system type.
 */
using ELDANOR.Common;

namespace ELDANOR.Data.Models.Settings
{
    public class DevicePushInfoCommand
    { 
        public string DeviceID { get; set; } 
        public string DeviceToken { get; set; } 
        public PhoneTypeClass DeviceOS { get; set; }
    }
}
