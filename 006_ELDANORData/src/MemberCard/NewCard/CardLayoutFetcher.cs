using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace ELDANOR.Data.Controllers.MemberCard.NewCard
{
    /// <summary>
    /// Reads a user's card layout from the settings linked to their student template.
    /// </summary>
    public class CardLayoutFetcher : ICardLayoutFetcher
    {
        private readonly DbConnection DBconnection;

        public CardLayoutFetcher(DbConnection connection)
        {
            DBconnection = connection;
        }

        /// <summary>
        /// Retrieves the row from the template, then maps this to the <see cref="DbCardLayout"/> object and. Falls back to the default values if any setting has been omitted.
        /// </summary>
        /// <param name="username">The targeted user for which the layout should be fetched.</param>
        /// <returns>The card layout for the specified user.</returns>
        public DbCardLayout FetchLayout(string username)
        {
            // top 1 means only one settings row is used, even if the joins produce more.
            var query = @"
Select distinct top 1 AppCardStudentSettings.ShowCardId, AppCardStudentSettings.CardIdField, AppCardStudentSettings.DataFields, AppCardStudentSettings.OrderByField, AppCardStudentSettings.OrderByDescending
From Students
Join ConfigurationTable On Students.TemplateNumber = ConfigurationTable.Number
Join AppCardStudentSettings On ConfigurationTable.AppCardStudentSettings_ID = AppCardStudentSettings.ID
Where
StudieNr = @username
";

            var cmd = DBconnection.CreateCommand();
            cmd.CommandText = query;

            // Set up parameter(s)
            cmd.Parameters.Add(new SqlParameter("username", username));

            // A user with no template settings row gets DefaultCard instead of an error.
            var reader = cmd.ExecuteReader();
            if (!reader.HasRows)
            {
                reader.Close();
                return DefaultCard();
            }
            reader.Read();
            // A null ShowCardId means the label is shown. A null OrderByDescending means ascending
            // order.
            var showCardId = (reader["ShowCardId"] as bool?) ?? true;
            var cardIdField = reader["CardIdField"] as string;
            var dataFields = reader["DataFields"] as string;
            var orderBy = reader["OrderByField"] as string;
            var orderByDesc = (reader["OrderByDescending"] as bool?) ?? false;
            reader.Close();

            // Blank DataFields falls back to DefaultLayout. Otherwise the column holds a JSON
            // array of Field. Fields with a blank DbColumn are dropped in either case.
            var fields = !string.IsNullOrWhiteSpace(dataFields) ? JsonSerializer.Deserialize<List<DbCardLayout.Field>>(dataFields) : DefaultLayout();
            fields = fields.Where(f => !string.IsNullOrWhiteSpace(f.DbColumn))
                 .ToList();

            return new DbCardLayout()
            {
                CardIdColumn = cardIdField,
                ShowCardIdLabel = showCardId,
                Fields = fields,
                OrderByField = orderBy,
                OrderByDescending = orderByDesc
            };
        }

        /// <summary>
        /// Gets a card with the bare minimum configuration necessary to return a result.
        /// </summary>
        private static DbCardLayout DefaultCard()
        {
            // OrderByField is left null here, so the default card has no explicit sort and is
            // ascending.
            return new DbCardLayout
            {
                CardIdColumn = "CardID",
                ShowCardIdLabel = true,
                Fields = DefaultLayout()
            };
        }

        /// <summary>
        /// Gets a list of criteria which should be visible by default.
        /// </summary>
        private static List<DbCardLayout.Field> DefaultLayout()
        {
            // Construct default card layout.
            return new List<DbCardLayout.Field>
            {
                new DbCardLayout.Field
                {
                    // Only the 1033 translation is supplied, so a lookup for any other key finds
                    // nothing for these default fields.
                    DbColumn= "StudieNr",
                    Translations = new Dictionary<int, string>
                    {
                        { 1033, "Username" }
                    }
                },
                new DbCardLayout.Field
                {
                    DbColumn = "BirthDay",
                    Translations = new Dictionary<int, string>
                    {
                        { 1033, "Birthday" }
                    }
                }
            };
        }
    }
}
