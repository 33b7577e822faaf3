/*
 * Card data with a list of header and value sections. ExpirationDate may be null, and Fields stays
 * null until it is assigned.
 */
using System;

namespace ELDANOR.Data.Models.MemberCard
{
    public class NewCard
    {
        public string FullName { get; set; }
        public string PictureUrl { get; set; }
        public string CardId { get; set; }
        public bool ShowCardIdLabel { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public CardSection[] Fields { get; set; }
    }

    public class CardSection
    {
        public string Header { get; set; }
        public string Value { get; set; }
    }
}
