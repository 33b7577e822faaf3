/*
 * Describes one lent book: titles, author, publisher, edition, ISBN, a recalled flag and a price.
 */
namespace ELDANOR.Data.Models.Lending
{
    public class LendingItem
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Author { get; set; }
        public string Publisher { get; set; }
        public string Edition { get; set; }
        public string ISBN { get; set; }
        /// <summary>
        /// A bool here, whereas BOSS student lendings hold Recalled as a string.
        /// </summary>
        public bool Recalled { get; set; }
        public decimal Price { get; set; }
    }
}
