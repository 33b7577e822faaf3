using System.Collections.Generic;

namespace ELDANOR.Data.Controllers.MemberCard.NewCard
{
    /// <summary>
    /// Reperesents a ready-to-process instruction set for presenting a member card.
    /// </summary>
    public class DbCardLayout
    {
        /// <summary>
        /// Gets a card with default confiugration
        /// </summary>
        public DbCardLayout()
        {

        }
        /// <summary>
        /// The name of the column in the Students table that represents the card Id.
        /// </summary>
        public string? CardIdColumn { get; set; }
        /// <summary>
        /// FetchLayout never sets this, so it stays null in every layout that method returns.
        /// </summary>
        public string? CardIdValue { get; set; }
        /// <summary>
        /// Whether or not to show the translated term for "Card Id".
        /// </summary>
        public bool ShowCardIdLabel { get; set; }
        /// <summary>
        /// The list of columns from the Students table that represent the data contained on the card, along with their formats.
        /// </summary>
        public List<Field> Fields { get; set; } = new List<Field>();
        /// <summary>
        ///  The oder by field 
        /// </summary>
        public string? OrderByField { get; set; }
        /// <summary>
        /// Whether the sort order should be descending or ascending, if not defined this is ascending
        /// </summary>
        public bool OrderByDescending { get; set; } = false;
        /// <summary>
        /// Encapsulates the settings and presentation instructions for a field.
        /// </summary>
        public class Field
        {
            /// <summary>
            /// The column in the student table the data should be retrieved from.
            /// </summary>
            public string DbColumn { get; set; }
            /// <summary>
            /// An SQL criteria statement to sum the aggregated data from.
            /// </summary>
            public string? SQLCriteria { get; set; }

            /// <summary>
            /// An dictionary representing the translated text of the field names. Select based on the cultureinfo you already have.
            /// </summary>
            public Dictionary<int, string> Translations { get; set; } = new Dictionary<int, string>();
        }
    }
}
