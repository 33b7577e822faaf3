namespace ELDANOR.Data.Models.Common
{
    // A CSV export made by ExportData/ExportCSV, as listed by ExportData/GetExportedFiles
    public class ExportedFile
    {
        public string entityName { get; set; }
        public DateTime createdDate { get; set; }
        public DateTime fromDate { get; set; }
        public DateTime toDate { get; set; }
        public string fileDownloadLink { get; set; }
    }
}
