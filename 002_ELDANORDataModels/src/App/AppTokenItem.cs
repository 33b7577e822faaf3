/*
 * Describes one registered app device: its user, device and push tokens, device identity, expiry
 * and last update, and which notification kinds it subscribes to.
 */
namespace ELDANOR.Data.Models.App
{
    using System;

    public class AppTokenItem
    {
        public int Id { get; set; }

        public string Username { get; set; }

        public string DeviceToken { get; set; }

        public string PushToken { get; set; }

        public string DeviceId { get; set; }

        public string DeviceName { get; set; }

        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// A plain int whose allowed values are not defined in this class.
        /// </summary>
        public int DeviceType { get; set; }

        public DateTime LastUpdated { get; set; }

        public bool SubNews { get; set; }

        public bool SubTimetable { get; set; }

        public bool SubTimetableChanges { get; set; }

        public int SubTimetableHoursBefore { get; set; }

        public bool SubGrades { get; set; }
    }
}
