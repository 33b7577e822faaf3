/*
 * Builds student and employee member-card models from the database through one shared connection.
 * GetStudentCard and GetEmployeeCard both run the embedded GetMemberCardInfo.sql script with the
 * username and fold every returned row into a single card. For most fields, the first usable value
 * is kept. GetStudentCard then closes its reader and calls FetchCustomFieldData. That method reads
 * which columns should stand in for the username and card ID, and fetches their values with
 * further commands on the same connection. Each reader is closed before the next command runs, so
 * no two readers are open on the connection at once.
 */
using System;
using System.Data.Common;
using ELDANOR.Data.Models.MemberCard;
using Microsoft.Data.SqlClient;

namespace ELDANOR.Data.Controllers.MemberCard
{
    public class MemberCard
    {
        /// <summary>
        /// The caller supplies this connection, and this class never opens or closes it.
        /// ExecuteReader throws if the connection is not open when a card method runs.
        /// </summary>
        private readonly DbConnection DBconnection;

        /// <summary>
        /// Static factory that is equivalent to the constructor; each call returns a new instance
        /// bound to the given connection.
        /// </summary>
        public static MemberCard Instance (DbConnection connection)
        {
            return new MemberCard(connection);   
        }

        public MemberCard(DbConnection connection) 
        {
            DBconnection = connection;
        }

        public StudentCard GetStudentCard(string username)
        {
            // The script must return FirstName, LastName, EndDate, SchoolCommunityHomeStartDate,
            // SchoolCommunityHomeEndDate, BirthDay and CardId, because each is read by name below
            // and a missing column makes the reader's indexer throw.
            var query = Helper.LoadResourceAsString("Resources.Sql.MemberCard.GetMemberCardInfo.sql");

            var cmd = DBconnection.CreateCommand();
            cmd.Parameters.Add(new SqlParameter("@username", username));
            cmd.CommandText = query;

            var card = new StudentCard();

            var reader = cmd.ExecuteReader();

            // Several rows can come back for one user. The name, home dates, birth date and card
            // ID keep the first usable value. The expiration date is overwritten by every
            // qualifying row: if rows A and B both qualify, B's date wins.
            while (reader.Read())
            {
                // Check for firstname and lastname
                if (string.IsNullOrEmpty(card.FullName))
                {
                    if (!string.IsNullOrEmpty(reader["FirstName"]?.ToString()))
                    {
                        // The name is set only when both parts are non-empty on the same row. A
                        // row with just a first name is skipped, and a later row may still supply
                        // both parts.
                        if (!string.IsNullOrEmpty(reader["LastName"]?.ToString()))
                            card.FullName = $"{reader["FirstName"]} {reader["LastName"]}";
                    }
                }

                // Check for date expired
                var endDateValue = reader["EndDate"];
                // DBNull or any non-DateTime value fails the pattern and leaves the field
                // unchanged. There is no already-set check here, unlike the blocks below.
                if (endDateValue is DateTime _date)
                {
                    if (Helper.DateTimeIsPastInitialTime(_date))
                    {
                        card.ExpirationDate = _date;
                    }
                }

                // Check for Home Start Date
                if (card.SchoolCommunityHomeStartDateTime == default)
                {
                    endDateValue = reader["SchoolCommunityHomeStartDate"];
                    if (endDateValue is DateTime _homeStartDate)
                    {
                        if (Helper.DateTimeIsPastInitialTime(_homeStartDate))
                        {
                            card.SchoolCommunityHomeStartDateTime = _homeStartDate;
                        }
                    }
                }

                // Check for Home End Date
                if (card.SchoolCommunityHomeEndDateTime == default)
                {
                    endDateValue = reader["SchoolCommunityHomeEndDate"];
                    if (endDateValue is DateTime _homeEndDate)
                    {
                        if (Helper.DateTimeIsPastInitialTime(_homeEndDate))
                        {
                            card.SchoolCommunityHomeEndDateTime = _homeEndDate;
                        }
                    }
                }

                // Check for birthdate
                var birthDateValue =  reader["BirthDay"];

                // The HasValue check keeps the first DateTime birthday; later rows cannot replace
                // it.
                if (!card.BirthDate.HasValue && birthDateValue is DateTime _birthDay)
                {
                    card.BirthDate = _birthDay;
                }

                // This is stamped with local time inside the loop, so it stays unset when the
                // query returns no rows.
                card.LastConfirmed = DateTime.Now;

                // Check for CardId
                if (!string.IsNullOrEmpty(reader["CardId"].ToString()) && string.IsNullOrEmpty(card.CardId))
                {
                    card.CardId = reader["CardId"].ToString();
                }

            }
            // The reader is closed here because FetchCustomFieldData runs three more commands on
            // this same connection.
            reader.Close();

            var customFieldData = FetchCustomFieldData(username);
            var customUsername = customFieldData.CustomUsername;
            var showCardIdLabel = customFieldData.ShowCardIdLabel;
            var customCardId = customFieldData.CustomCardId;

            // ?? falls back only on null. When a username column is configured but its lookup
            // finds no row, FetchCustomFieldData returns an empty string, and that empty string
            // becomes the card's username.
            card.Username = customUsername ?? username;

            card.ShowCardIdLabel = showCardIdLabel;
            // A configured card-ID column overrides any CardId read from the rows above. When no
            // column is configured, the value is null and the row value is kept.
            card.CardId = customCardId ?? card.CardId;

            return card;
        }
        public EmployeeCard GetEmployeeCard(string username)
        {
            var query = Helper.LoadResourceAsString("Resources.Sql.MemberCard.GetMemberCardInfo.sql");

            var cmd = DBconnection.CreateCommand();
            cmd.Parameters.Add(new SqlParameter("@username", username));
            cmd.CommandText = query;

            // Employee cards keep the username exactly as passed. Only the name and birth date are
            // taken from the rows, and no custom-field lookup is done.
            var card = new EmployeeCard { Username = username };

            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Check for firstname and lastname
                if (string.IsNullOrEmpty(card.FullName))
                {
                    if (!string.IsNullOrEmpty(reader["FirstName"]?.ToString()))
                    {
                        if (!string.IsNullOrEmpty(reader["LastName"]?.ToString()))
                            card.FullName = $"{reader["FirstName"]} {reader["LastName"]}";
                    }
                }

                // Check for birthdate
                var birthDateValue = reader["BirthDay"];

                if (!card.BirthDate.HasValue && birthDateValue is DateTime _birthDay)
                {
                    card.BirthDate = _birthDay;
                }
            }
            reader.Close();

            return card;
        }
        /// <summary>
        /// Reads three settings for the user by position: column 0 names a replacement column for
        /// the username, column 1 is the card-ID label flag, and column 2 names a replacement
        /// column for the card ID. Each named column is then read with MemberCardGetFieldValue.sql,
        /// whose {0} placeholder is filled with that column name.
        /// </summary>
        private CustomFieldData FetchCustomFieldData(string username)
        {
            var query = Helper.LoadResourceAsString("Resources.Sql.MemberCard.MemberCardGetDbField.sql");

            var column = "";
            var showCardIdLabel = false;
            var cardIdColumn = "";
            var cmd = DBconnection.CreateCommand();
            cmd.Parameters.Add(new SqlParameter("@username", username));
            cmd.CommandText = query;

            var reader = cmd.ExecuteReader();
            // If several rows come back, the last row wins. With no rows the label flag stays
            // false, but a row holding NULL in column 1 sets it to true.
            while (reader.Read())
            {
                column = reader[0] != DBNull.Value ? reader[0].ToString() : "";
                showCardIdLabel = reader[1] != DBNull.Value ? (bool)reader[1] : true;
                cardIdColumn = reader[2] != DBNull.Value ? reader[2].ToString() : "";
            }
            reader.Close();

            string customUsername = null;

            // An empty column name means no substitution. customUsername stays null, so
            // GetStudentCard keeps the original username.
            if (!string.IsNullOrEmpty(column))
            {
                query = Helper.LoadResourceAsString("Resources.Sql.MemberCard.MemberCardGetFieldValue.sql");

                var cmd2 = DBconnection.CreateCommand();
                cmd2.CommandText = string.Format(query, column);
                cmd2.Parameters.Add(new SqlParameter("@username", username));

                reader = cmd2.ExecuteReader();

                if (reader.HasRows)
                {
                    reader.Read();
                    // The value is read back under the same column name that was formatted into
                    // the query, and only the first row is used.
                    customUsername = reader[column].ToString();
                }
                else
                {
                    // An empty string, rather than null, marks a column that is configured but has
                    // no matching row.
                    customUsername = string.Empty;
                }

                reader.Close();
            }

            string customCardId = null;

            // This mirrors the username lookup: no column gives null, and a column with no row
            // gives an empty string.
            if (!string.IsNullOrEmpty(cardIdColumn))
            {
                query = Helper.LoadResourceAsString("Resources.Sql.MemberCard.MemberCardGetFieldValue.sql");

                var cmd3 = DBconnection.CreateCommand();
                cmd3.CommandText = string.Format(query, cardIdColumn);
                cmd3.Parameters.Add(new SqlParameter("@username", username));

                reader = cmd3.ExecuteReader();

                if (reader.HasRows)
                {
                    reader.Read();
                    customCardId = reader[cardIdColumn].ToString();
                }
                else
                {
                    customCardId = string.Empty;
                }

                reader.Close();
            }

            return new CustomFieldData
            {
                CustomUsername = customUsername,
                ShowCardIdLabel = showCardIdLabel,
                CustomCardId = customCardId
            };
        }


        /// <summary>
        /// Carries the three lookup results back to GetStudentCard; a null string there means no
        /// column was configured.
        /// </summary>
        private class CustomFieldData
        {
            public string CustomUsername { get; set; }
            public bool ShowCardIdLabel { get; set; }
            public string CustomCardId { get; set; }
        }
    }
}
