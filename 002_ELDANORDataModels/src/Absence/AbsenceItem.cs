/*
 * Extends an absence registration with the student's name parts, pictures and the related reasons,
 * notes, text messages and admin notices.
 */
using System.Collections.Generic;
using System.ComponentModel;

using ELDANOR.Common.Absence;

namespace ELDANOR.Data.Models.Absence
{
    public class AbsenceItem : AbsenceRegistration
    {
        [DisplayName("Username")]
        public string UserName { get; set; }

        [DisplayName("Givenname")]
        public string FirstName { get; set; }

        [DisplayName("Surname")]
        public string LastName { get; set; }

        /// <summary>
        /// Concatenating null yields an empty piece and Trim removes the spare space. FirstName
        /// "Jo" with LastName null gives "Jo", and both null give an empty string.
        /// </summary>
        [DisplayName("Name")]
        public string FullName { get { return (FirstName + " " + LastName).Trim(); } }

        public string Picture { get; set; }
        public string PictureSmall { get; set; }
        public string PictureMedium { get; set; }
        public string PictureLarge { get; set; }
        public string AbsenceReason { get; set; }
        public List<StudentReason> Reasons { get; set; } = new List<StudentReason>();
        /// <summary>
        /// Notes has no initializer and stays null until assigned, unlike the other three lists.
        /// </summary>
        public List<AbsenceNote> Notes { get; set; }
        public List<AbsenceSms> TextMessages { get; set; } = new List<AbsenceSms>();
        public List<AdminAbsentNotice> AdminAbsentNotices { get; set; } = new List<AdminAbsentNotice>();

        public AbsenceItem()
        {
        }

        /// <summary>
        /// Passes all four values on to the AbsenceRegistration constructor and sets nothing else.
        /// </summary>
        public AbsenceItem(string sliId, string tooLate, AbsenceCodes absenceStatus, bool allowChange)
            : base(sliId, tooLate, absenceStatus, allowChange)
        {
        }
    }
}
