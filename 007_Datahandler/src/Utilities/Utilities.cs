// Utilities: ELDANOR's own AD, SMS and date helpers used by UserManagement, written from their callers.
// AD needs an Active Directory domain (Windows only).
using System;
using System.DirectoryServices;
using ELDANOR;

namespace Utilities
{
    public class AD
    {
        public SearchResult GetUserInfoNew(string UserName, DirectoryEntry Entry)
        {
            using (var Searcher = new DirectorySearcher(Entry) { Filter = "(&(objectCategory=person)(objectClass=user)(sAMAccountName=" + UserName + "))" })
            {
                return Searcher.FindOne();
            }
        }

        // Primary SMTP address (proxyAddresses "SMTP:"), else mail. Throws when the user is not in the domain.
        public string GetPrimaryMailAdressNew(string UserName, DirectoryEntry Entry)
        {
            var User = GetUserInfoNew(UserName, Entry);
            if (User == null) { throw new ELDANORException("User not found: " + UserName, ELDANORExceptionCode.UserNotFound); }

            foreach (var Address in User.Properties["proxyAddresses"])
            {
                if (Address.ToString().StartsWith("SMTP:", StringComparison.Ordinal)) { return Address.ToString().Substring(5); }
            }
            return User.Properties["mail"].Count > 0 ? User.Properties["mail"][0].ToString() : "";
        }

        // NetBIOS name of the domain at Path ("LDAP://domain"): its crossRef in the configuration partition
        // (read with the credentials of the running account, as a password cannot be read back from Entry).
        public string GetNetBiosName(string Path, DirectoryEntry Entry)
        {
            var Server = Path.Substring(Path.IndexOf("//", StringComparison.Ordinal) + 2).Split('/')[0];
            using (var RootDSE = new DirectoryEntry("LDAP://" + Server + "/RootDSE"))
            using (var Partitions = new DirectoryEntry("LDAP://" + Server + "/CN=Partitions," + RootDSE.Properties["configurationNamingContext"].Value))
            using (var Searcher = new DirectorySearcher(Partitions, "(&(objectClass=crossRef)(nCName=" + RootDSE.Properties["defaultNamingContext"].Value + ")(nETBIOSName=*))", new[] { "nETBIOSName" }))
            {
                var Result = Searcher.FindOne();
                return Result == null ? "" : Result.Properties["nETBIOSName"][0].ToString();
            }
        }
    }

    // One SMS or mail to send (GenerateSMS).
    public class SMS
    {
        public string Username { get; set; } = "";
        public string Domain { get; set; } = "";
        public string PhoneNumber { get; set; } = "";
        public string EMail { get; set; } = "";
        public string Message { get; set; } = "";
        public bool NeverReceiveSMS { get; set; }
    }

    public static class DateHelper
    {
        public enum DateInterval { Day, Hour, Minute, Second }

        // As VB DateDiff: the number of interval boundaries between the two times.
        public static long DateDiff(DateInterval Interval, DateTime StartDate, DateTime EndDate)
        {
            long TicksPer = Interval switch
            {
                DateInterval.Day => TimeSpan.TicksPerDay,
                DateInterval.Hour => TimeSpan.TicksPerHour,
                DateInterval.Minute => TimeSpan.TicksPerMinute,
                _ => TimeSpan.TicksPerSecond,
            };
            return EndDate.Ticks / TicksPer - StartDate.Ticks / TicksPer;
        }
    }
}
