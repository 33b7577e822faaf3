/*
 * Adds to the base card its confirmation, expiry and school community home dates, a card ID, and a
 * label flag that starts true.
 */
using System;

namespace ELDANOR.Data.Models.MemberCard
{
    public class StudentCard : BaseCard
    {
        public DateTime LastConfirmed { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime SchoolCommunityHomeStartDateTime { get; set; }
        public DateTime SchoolCommunityHomeEndDateTime { get; set; }
        public string CardId { get; set; }
        public bool ShowCardIdLabel { get; set; } = true;
    }
}
