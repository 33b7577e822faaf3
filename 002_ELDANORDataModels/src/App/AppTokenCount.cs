/*
 * Counts app tokens per platform (unknown, iOS, Android, Windows) and in total, each beside a
 * count of distinct users.
 */
namespace ELDANOR.Data.Models.App
{
    public class AppTokenCount
    {
        public int Unknown { get; set; }
        public int UnknownDistinctUser { get; set; }
        public int Ios { get; set; }
        public int IosDistinctUser { get; set; }
        public int Android { get; set; }
        public int AndroidDistinctUser { get; set; }
        public int Windows { get; set; }
        public int WindowsDistinctUser { get; set; }
        public int Total { get; set; }
        public int TotalDistinctUser { get; set; }
    }
}
