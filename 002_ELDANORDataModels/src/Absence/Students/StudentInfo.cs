/*
 * Flat student identity details; BirthDay is a string rather than a DateTime, so no date parsing
 * or checking happens here, and every field starts null.
 */
namespace ELDANOR.Data.Models.Absence.Students
{
    public class StudentInfo
    {
        public string FullName { get; set; }
        public string SSN { get; set; }
        public int SLI_ID { get; set; }
        public string UserName { get; set; }
        public string Adresse { get; set; }
        public string BirthDay { get; set; }
        public string GivenName { get; set; }
        public string PhoneNumber { get; set; }
        public string PrivateMail { get; set; }
        public string StudieNr { get; set; }
        public string SurName { get; set; }
    }
}
