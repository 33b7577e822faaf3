/*
 * Abstract base for app login commands, carrying the device ID, device name and phone type that
 * each command shares.
 */
using ELDANOR.Common;

namespace ELDANOR.Data.Models.App.Authenticate
{
    public abstract class AuthenticateCommand
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }

        public PhoneTypeClass PhoneType { get; set; }
    }
}
