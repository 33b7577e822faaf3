/*
 * Shared person fields for member cards. The class is abstract, so only derived cards are created.
 */
using System;

namespace ELDANOR.Data.Models.MemberCard
{
    public abstract class BaseCard
    {
        public string Username { get; set; }
        public string PictureUrl { get; set; }
        public string FullName { get; set; }
        public DateTime? BirthDate { get; set;  }
    }
}
