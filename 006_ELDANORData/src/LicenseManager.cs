/*
 * Reads signed license records from the LicenseKeys table, checks each record's RSA signature,
 * parses its text as line-based version 2 or JSON version 4, and merges all records into one set
 * of license types, modules and an overall expiration status held on a LicenseManager instance.
 * Decrypt is the entry point: it loads rows, builds one LicenseModel per row with its own status,
 * then calls FillGlobalLicense to merge them into the instance lists, so those lists only mean
 * something after Decrypt has completed. UpdateDBLicenseKeyV4 writes a record back by its key.
 * News maps a user's news settings and feed rows and points picture URLs at local image files when
 * they exist. SchoolInformation reads published history, department and education rows in one
 * batch and attaches picture URLs the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using static ELDANOR.Data.Models.LicenseManager;
using ELDANOR.Licenses;

namespace ELDANOR.Data.Controllers
{
    public class LicenseManager
    {
        /// <summary>
        /// Summary text. Decrypt sets it when no row is found, and FillGlobalLicense sets it to
        /// either the joined per-record messages or one line with the latest expiration date or
        /// "never expires".
        /// </summary>
        public string LicenseInfoStr { get; set; } = "";
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// Merged licenses across all records, one entry per license type, carrying the latest
        /// expiration seen; rebuilt on each Decrypt call.
        /// </summary>
        public List<License> Licenses { get; set; } = new List<License>();
        /// <summary>
        /// License types still valid today (no expiration, or expiring today or later);
        /// DoesLicenseExist and the instance DoesAllLicensesExist look here.
        /// </summary>
        public List<LicenseTypes> LicenseTypesList { get; set; } = new List<LicenseTypes>();
        /// <summary>
        /// Modules merged across records by case-insensitive name and sorted by name at the end of
        /// FillGlobalLicense.
        /// </summary>
        public List<Module> Modules { get; set; } = new List<Module>();

        public List<LicenseModel> LicenseModels { get; set; } = new List<LicenseModel>();
        /// <summary>
        /// Taken from the first record only, even when several rows are loaded.
        /// </summary>
        public int CustomerID { get; set; } = 0;
        /// <summary>
        /// FillGlobalLicense sets this to LicenseExpired when no record is usable and leaves it
        /// unchanged otherwise.
        /// </summary>
        public ELDANORExceptionCode ExceptionCode { get; set; }

        /// <summary>
        /// RSA public key in XML form; VerifySignedHash uses it for every record whatever its
        /// version.
        /// </summary>
        private static readonly string publicKeyXMLV2 = @"<RSAKeyValue><Modulus>UeCdnT/xt4KDKjk6YrMDq2AZsmiiztJXnVoGri0usxVt/SOuHo0W1GSOa4JTLzvjDWFxDXyEbqdsGYge+FnAa3rAkSf3E80WdBqELXR6tT4ycWjV6kvxWLSJF3z4QCGFxnDUH8PhFqehX7EgSHgUaIPNqH2eTP150ZiM91nFf2Eu7VqEA5hUmGaTmsZHl53Flm0Do36Rgy6e0Wwta3R/zOhHeUCvukxgUUX5mVY3pyMURAJJLlRt+/4J50iBlelqmAovdiCY8c5Mg55IaR4H1Nqm5WXLpUpxTBBmtWEanzf+fCYiBCK1oiMC6Q+tpNwwzTNkRB9N7TnZONzoSsN1Gk4N344kyxowOV0fg9c+leK97jxQjKa4nXZWwKTwP2I1Zqi5Ow5B5lXunk5j6zxjkASppcqL5W0c8kTGPnKJc3Ij+TBTIvm2IlE7HLahe/uVQS9SCWb9fWCNYVrlL2o1JyCosXE8M10r29XrDYo6A+kgS4JjjRlwZWUddBxsVhTJifXUAI5714SpXHa2iKRYkWP1h0eRT2TejfvPqIX+lzOlG7X7bIWudlXeZIIfjiQ4eQPCHaFPVbkOatUHhR+CkPAbmFGDkgere3Yb6d1qGhSUxScaAOKF+tX7Wh8xxQgnvo5oU2nknRnW+xDi4okea99geh10tCRDjky/6yMnOyU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Base64-decodes the signature and checks it against the UTF-8 bytes of the text with
        /// SHA-512; a malformed Base64 string throws instead of returning false.
        /// </summary>
        private static bool VerifySignedHash(string OriginalText, string SignedData, int Version)
        {
            byte[] SignedDataBytes = Convert.FromBase64String(SignedData);
            byte[] DataToVerifyBytes = Encoding.UTF8.GetBytes(OriginalText);

            var RSAalg = new System.Security.Cryptography.RSACryptoServiceProvider();
            RSAalg.FromXmlString(publicKeyXMLV2);
            return RSAalg.VerifyData(DataToVerifyBytes, System.Security.Cryptography.SHA512.Create(), SignedDataBytes);
        }

        /// <summary>
        /// Updates the row whose LicenseKey matches; when no row matches, nothing changes and no
        /// error is raised, since the affected-row count is ignored.
        /// </summary>
        public static async Task UpdateDBLicenseKeyV4(SqlConnection LocalSQLDBConnection, LicenseModel License)
        {
            SqlCommand cmdSel = new SqlCommand(@"
Update LicenseKeys Set 
CustomerID = @CustomerID
, CompanyName = @CompanyName
, License = @License
, LicenseText = @LicenseText
, ExpirationDate = @ExpirationDate
, LastUpdated = @LastUpdated
, Version = @Version
Where
LicenseKey = @LicenseKey
", LocalSQLDBConnection);

            cmdSel.Parameters.AddWithValue("LicenseKey", License.LicenseKey);
            cmdSel.Parameters.AddWithValue("CustomerID", License.CustomerID);
            cmdSel.Parameters.AddWithValue("CompanyName", License.CompanyName);
            cmdSel.Parameters.AddWithValue("License", License.License);
            cmdSel.Parameters.AddWithValue("LicenseText", License.LicenseText);
            // A null parameter value is not sent as SQL NULL by ADO.NET, so DBNull.Value is needed
            // to clear the column.
            if (License.ExpirationDate == null)
            {
                cmdSel.Parameters.AddWithValue("ExpirationDate", DBNull.Value);
            }
            else
            {
                cmdSel.Parameters.AddWithValue("ExpirationDate", License.ExpirationDate);
            }
            // The stored timestamp is the local server time with its offset, not a value from the
            // license.
            cmdSel.Parameters.AddWithValue("LastUpdated", DateTimeOffset.Now);
            cmdSel.Parameters.AddWithValue("Version", License.Version);
            await cmdSel.ExecuteNonQueryAsync();
        }
        
        /// <summary>
        /// Returns the first license of that type, or null when the list has none.
        /// </summary>
        public static License GetLicense(List<License> licenseList, LicenseTypes licenseType)
        {
            return licenseList.FirstOrDefault(x => x.LicenseType == licenseType);
        }

        public bool DoesLicenseExist(LicenseTypes licenseType)
        {
            return LicenseTypesList.Contains(licenseType);
        }

        /// <summary>
        /// True when at least one of the given types is present. For example, held {A, B} and asked
        /// {B, C} intersect to {B}, count 1, so true; an empty request list gives false.
        /// </summary>
        public bool DoesAllLicensesExist(List<LicenseTypes> licenseTypes)
        {
            return LicenseTypesList.Intersect(licenseTypes).ToList().Count > 0;
        }

        /// <summary>
        /// Same test against a model's LicenseTypes, which only FillGlobalLicense fills.
        /// </summary>
        public static bool DoesAllLicensesExist(LicenseModel LicenseModel, List<LicenseTypes> licenseTypes)
        {
            return LicenseModel.LicenseTypes.Intersect(licenseTypes).ToList().Count > 0;
        }

        /// <summary>
        /// Loads every row with a License value, or only the row with the given ID when
        /// LicenseKeyID is not 0, then verifies, parses and merges them.
        /// </summary>
        public async Task<string> Decrypt(SqlConnection LocalSQLDBConnection, int LicenseKeyID = 0)
        {
            SqlCommand cmdSel = new SqlCommand($@"
Select *
From LicenseKeys
Where
License Is Not Null
{(LicenseKeyID != 0 ? $"And ID = {LicenseKeyID}" : "")}
", LocalSQLDBConnection);

            var TempDataset = new DataSet();
            var da = new SqlDataAdapter(cmdSel);
            // SqlDataAdapter.Fill is synchronous, so it runs on the thread pool to keep the caller
            // awaitable.
            await Task.Run(() => da.Fill(TempDataset));
            var LicenseDt = TempDataset.Tables[0];

            // Throwing here also guarantees FillGlobalLicense receives at least one model, which
            // its FirstOrDefault().CustomerID relies on.
            if (LicenseDt.Rows.Count == 0)
            {
                LicenseInfoStr = "License not found in database";
                throw new ELDANORException(LicenseInfoStr, ELDANORExceptionCode.LicenseKeyNotFound);
            }

            // Only these two lists are reset; LicenseTypesList and Modules keep entries from
            // earlier calls, and the Contains and name lookups stop them from gaining duplicates.
            Licenses.Clear();
            LicenseModels.Clear();
            foreach (DataRow dr in LicenseDt.Rows)
            {
                // Any row that fails verification aborts the whole call before FillGlobalLicense
                // runs, so the instance lists stay partly rebuilt.
                if (!VerifySignedHash(dr["LicenseText"].ToString(), dr["License"].ToString(), (int)dr["Version"]))
                {
                    throw new Exception("Failed to verify license key");
                }

                LicenseModel DecryptedLicenseModel;
                switch ((int)dr["Version"])
                {
                    case 2:
                        // Version 2 text is line based; the split uses the platform's
                        // Environment.NewLine.
                        DecryptedLicenseModel = DecryptV2(dr, dr["LicenseText"].ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None).ToList());
                        break;
                    case 4:
                        DecryptedLicenseModel = DecryptV4(dr, dr["LicenseText"].ToString());
                        break;
                    default:
                        throw new NotSupportedException($"License version {(int)dr["Version"]} is not supported");
                }

                // Sets each record's own status; FillGlobalLicense later reads these codes to
                // decide the overall result.
                if ((DecryptedLicenseModel.ExpirationDate) == null)
                {
                    DecryptedLicenseModel.LicenseInfoStr += DecryptedLicenseModel.CompanyName + " never expires";
                }
                else
                {
                    // TimeSpan.Days truncates toward zero, so an expiration less than a day in the
                    // past gives 0 and still counts as valid, while 29.9 days left gives 29.
                    int DaysLeft = (Convert.ToDateTime(DecryptedLicenseModel.ExpirationDate) - DateTime.Now).Days;

                    if (DaysLeft < 0)
                    {
                        DecryptedLicenseModel.LicenseInfoStr += $"{DecryptedLicenseModel.CompanyName} not valid after: {DecryptedLicenseModel.ExpirationDate:d}";
                        DecryptedLicenseModel.ExceptionCode = ELDANORExceptionCode.LicenseExpired;
                    }
                    else
                    {
                        DecryptedLicenseModel.LicenseInfoStr = $"{DecryptedLicenseModel.CompanyName} will expire: {DecryptedLicenseModel.ExpirationDate:d}";
                        // Records with 0 to 29 whole days left get the LicenseExpiration warning;
                        // 30 or more keep their existing code.
                        if (DaysLeft >= 0 && DaysLeft < 30)
                        {
                            DecryptedLicenseModel.ExceptionCode = ELDANORExceptionCode.LicenseExpiration;
                        }
                    }
                }

                LicenseModels.Add(DecryptedLicenseModel);
            }

            FillGlobalLicense();

            return LicenseInfoStr;
        }

        /// <summary>
        /// Merges the per-record models: sets the overall status and summary, then folds every
        /// model's licenses and modules into the instance lists.
        /// </summary>
        private void FillGlobalLicense()
        {
            CustomerID = LicenseModels.FirstOrDefault().CustomerID;

            // The overall result is expired only when no record has Success or LicenseExpiration,
            // i.e. every record is expired or carries some other code.
            if (LicenseModels.FirstOrDefault(x => x.ExceptionCode == ELDANORExceptionCode.Success || x.ExceptionCode == ELDANORExceptionCode.LicenseExpiration) == null)
            {
                ExceptionCode = ELDANORExceptionCode.LicenseExpired;
                LicenseInfoStr = string.Join("\r\n", LicenseModels.Select(x => x.LicenseInfoStr));
            }
            else
            {
                // Finds the latest expiration date. With two dated records D1 < D2, the running
                // value moves to D1 then D2. A record without a date that is reached while the
                // value is still MinValue sets it to MaxValue, which no later dated record can
                // exceed.
                var LongestExpirationDate = DateTime.MinValue;
                foreach (var model in LicenseModels)
                {
                    var value = LongestExpirationDate;
                    DateTime? num = model.ExpirationDate;
                    DateTime? nullable1 = num == null ? new DateTime?(DateTime.MinValue) : model.ExpirationDate;
                    if (value <= nullable1.GetValueOrDefault() && nullable1.HasValue)
                    {
                        nullable1 = model.ExpirationDate;
                        LongestExpirationDate = nullable1 == null ? DateTime.MaxValue : Convert.ToDateTime(model.ExpirationDate);
                    }
                }

                // MaxValue marks "never expires" and is stored as a null ExpirationDate.
                if (LongestExpirationDate == DateTime.MaxValue)
                {
                    ExpirationDate = new DateTime?();
                }
                else
                {
                    ExpirationDate = new DateTime?(LongestExpirationDate);
                }

                DateTime? nullable = ExpirationDate;
                LicenseInfoStr = !nullable.HasValue ? "License never expires" : "License will expire: " + Convert.ToDateTime(ExpirationDate).ToShortDateString();
            }

            // For each type the first license seen is kept and later ones only extend its
            // expiration. A null expiration on the stored entry makes the > comparison false, so a
            // dated item cannot shorten it.
            foreach (LicenseModel LicenseModel in LicenseModels)
            {
                foreach (var Item in LicenseModel.Licenses)
                {
                    var License = Licenses.FirstOrDefault(x => x.LicenseType == Item.LicenseType);
                    if (License == null)
                    {
                        Licenses.Add(Item);
                    }
                    else
                    {
                        if (Item.ExpiresOn == null || Item.ExpiresOn > License.ExpiresOn)
                        {
                            License.ExpiresOn = Item.ExpiresOn;
                        }
                    }


                    // Only licenses not yet expired are recorded as available types, both on the
                    // model and in LicenseTypesList.
                    if (Item.ExpiresOn == null || Item.ExpiresOn.Value >= DateTime.Today.Date)
                    {
                        LicenseModel.LicenseTypes.Add(Item.LicenseType);
                        if (!LicenseTypesList.Contains(Item.LicenseType))
                        {
                            LicenseTypesList.Add(Item.LicenseType);
                        }
                    }
                }

                foreach (var Item in LicenseModel.Modules)
                {
                    // Module names match case-insensitively, and a new Module object is stored
                    // rather than the record's own item.
                    var Module = Modules.FirstOrDefault(x => x.Name.Equals(Item.Name, StringComparison.OrdinalIgnoreCase));
                    if (Module == null)
                    {
                        Modules.Add(new Module() { Name = Item.Name, ExpiresOn = Item.ExpiresOn });
                    }
                    else
                    {
                        if (Item.ExpiresOn == null || Item.ExpiresOn > Module.ExpiresOn)
                        {
                            Module.ExpiresOn = Item.ExpiresOn;
                        }
                    }
                }
            }

            Modules = Modules.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Builds a model from a version 2 record: row columns give the identity, and each text
        /// line shaped like type¤date adds a license.
        /// </summary>
        private LicenseModel DecryptV2(DataRow dr, List<string> DeCryptedKey)
        {
            LicenseModel LicenseModel = new LicenseModel()
            {
                ID = (int)dr["ID"],
                CustomerID = (int)dr["CustomerID"],
                Version = (int)dr["Version"],
                LicenseKey = dr["LicenseKey"].ToString(),
                LicenseText = dr["LicenseText"].ToString(),
                License = dr["License"].ToString(),
                CompanyName = (dr["CompanyName"] == DBNull.Value) ? "" : dr["CompanyName"].ToString()
            };

            foreach (string s in DeCryptedKey)
            {
                // Lines without the ¤ separator are skipped; these include the expiration line
                // read below.
                string[] Parts = s.Split('¤');
                if (Parts.Length == 1) continue;

                License NewLicense = new License();
                try
                {
                    // A non-numeric type part skips the line; the number is cast to LicenseTypes
                    // without a range check.
                    if (int.TryParse(Parts[0], out var _ELDANORLicenseType))
                        NewLicense.LicenseType = (LicenseTypes)_ELDANORLicenseType;
                    else
                        continue;
                }
                catch (ELDANORException)
                {
                    continue;
                }

                if (!string.IsNullOrWhiteSpace(Parts[1]))
                {
                    // A blank date part leaves ExpiresOn null, meaning no expiration for that
                    // license.
                    NewLicense.ExpiresOn = DateTime.ParseExact(Parts[1], "dd-MM-yyyy", null);
                }

                // A repeated type only extends an existing dated expiration with a later date. An
                // existing null stays null, because the comparison with null is false.
                License License = LicenseModel.Licenses.FirstOrDefault(x => x.LicenseType == NewLicense.LicenseType);
                if (License != null)
                {
                    if (NewLicense.ExpiresOn != null && NewLicense.ExpiresOn > License.ExpiresOn)
                    {
                        License.ExpiresOn = NewLicense.ExpiresOn;
                    }
                    continue;
                }

                LicenseModel.Licenses.Add(NewLicense);
            }

            // The third line holds the record-wide expiration as dd-MM-yyyy; text with fewer than
            // three lines throws here.
            if (!string.IsNullOrWhiteSpace(DeCryptedKey[2]))
            {
                string[] DateParts = DeCryptedKey[2].Split('-');
                // The split parts are reversed into year, month, day for the constructor, with
                // spaces trimmed from each part.
                LicenseModel.ExpirationDate = new DateTime(Convert.ToInt32(DateParts[2].Trim(' ')), Convert.ToInt32(DateParts[1].Trim(' ')), Convert.ToInt32(DateParts[0].Trim(' ')));
            }


            return LicenseModel;
        }

        /// <summary>
        /// Version 4 text is the JSON form of LicenseModel itself; only ID, LicenseText and License
        /// are overwritten from the row, and the other fields come from the JSON.
        /// </summary>
        private LicenseModel DecryptV4(DataRow dr, string DeCryptedKey)
        {
            var License = JsonSerializer.Deserialize<LicenseModel>(DeCryptedKey);
            License.ID = (int)dr["ID"];
            License.LicenseText = dr["LicenseText"].ToString();
            License.License = dr["License"].ToString();

            return License;
        }
    }

    public static class News
    {
        /// <summary>
        /// Runs a query loaded through Helper.LoadResourceAsString with the user name and maps each
        /// row to a settings object; DBNull columns become empty strings through ToString.
        /// </summary>
        public static async Task<List<Models.NewsSettings>> GetNewsSettings(System.Data.Common.DbConnection localSqlConnection, string username)
        {
            string Query = Helper.LoadResourceAsString("Resources.Sql.News.GetNewsSettings.sql");

            System.Data.Common.DbCommand cmdSel = localSqlConnection.CreateCommand();
            cmdSel.CommandText = Query;
            cmdSel.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter() { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            // Only the first result table is read.
            var Data = await SqlHandler.FillDataSetAsync(cmdSel);

            var Table = Data.Tables[0];

            List<Models.NewsSettings> NewsSettings = new List<Models.NewsSettings>();

            foreach (DataRow row in Table.Rows)
            {
                NewsSettings.Add(new Models.NewsSettings()
                {
                    FeedUrl = row["FeedURL"].ToString(),
                    Description = row["Description"].ToString(),
                    DaysBack = row["DaysBack"].ToString(),
                    AccessToken = row["AccessToken"].ToString(),
                    RssFeedDownloadsId = row["RSSFeedsDownloads_ID"].ToString()
                });
            }

            return NewsSettings;
        }
        /// <summary>
        /// Loads the user's news feed rows and, for app news, swaps in local picture URLs when
        /// matching files exist.
        /// </summary>
        public static async Task<List<Models.NewsItem>> GetNewsFeed(System.Data.Common.DbConnection localSqlConnection, string username, string urlPathToNewsPictures)
        {
            string Query = Helper.LoadResourceAsString("Resources.Sql.News.GetNewsFeed.sql");

            System.Data.Common.DbCommand cmdSel = localSqlConnection.CreateCommand();
            cmdSel.CommandText = Query;
            cmdSel.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter() { ParameterName = "@username", Value = username, SqlDbType = SqlDbType.NVarChar });

            var Data = await SqlHandler.FillDataSetAsync(cmdSel);

            var Table = Data.Tables[0];

            List<Models.NewsItem> NewsItems = new List<Models.NewsItem>();

            foreach (DataRow row in Table.Rows)
            {
                // The int, bool and DateTime casts throw on a DBNull column; PublishEndDate uses
                // "as", so DBNull becomes null.
                var _newsItem = new Models.NewsItem()
                {
                    Title = row["Title"].ToString(),
                    Description = row["Description"].ToString(),
                    Link = row["Link"].ToString(),
                    ImageUrl = row["ImageURL"].ToString(),
                    LargePictureUrl = row["LargePictureURL"].ToString(),
                    Id = (int)row["ID"],
                    EldanorAppNews = (bool)row["ELDANORAppNews"],
                    PublishStartDateTime = (DateTime)row["PublishStartDate"],
                    PublishEndDateTime = row["PublishEndDate"] as DateTime?
                };

                // Only app news with a nonzero ID can take local pictures; the other items keep
                // the URLs from the database.
                if (_newsItem.EldanorAppNews && _newsItem.Id != 0)
                {
                    string PrivatePath;
                    PrivatePath = AppContext.BaseDirectory;

                    // The file is looked up relative to the application's base directory, and the
                    // URL is the given prefix plus the file name. For example, a prefix "/pics/"
                    // and ID 42 give "/pics/42-Large.jpg", so the prefix has to end with a
                    // separator.
                    if (System.IO.File.Exists($@"{PrivatePath}\..\App\NewsPictures\{_newsItem.Id}-Large.jpg"))
                    {
                        _newsItem.LargePictureUrl = $"{urlPathToNewsPictures}{_newsItem.Id}-Large.jpg";
                    }
                    if (System.IO.File.Exists($@"{PrivatePath}\..\App\NewsPictures\{_newsItem.Id}-Small.jpg"))
                    {
                        _newsItem.ImageUrl = $"{urlPathToNewsPictures}{_newsItem.Id}-Small.jpg";
                    }
                }
                NewsItems.Add(_newsItem);
            }

            return NewsItems;
        }
    }

    public class SchoolInformation
    {
        /// <summary>
        /// Runs three SELECT statements as one batch and builds the history, department and
        /// education sections from the result tables in that order.
        /// </summary>
        public static Models.SchoolInformation.SchoolInformation GetSchoolInformation(System.Data.Common.DbConnection localSqlConnection, string urlPathToInfoPictures)
        {
            var cmdSel = localSqlConnection.CreateCommand();
            // The table order in the DataSet follows the statement order, and the indexes 0, 1 and
            // 2 below depend on it.
            string SQLQuery = @"
SELECT * FROM SchoolInfo_History where Published = 1
SELECT * FROM SchoolInfo_Departments where Published = 1
SELECT * FROM SchoolInfo_Educations where Published = 1
";
            cmdSel.CommandText = SQLQuery;
            // Unlike the News methods, this call is synchronous.
            var Data = SqlHandler.FillDataSet(cmdSel);

            var SchoolInformation = new Models.SchoolInformation.SchoolInformation
            {
                History = GetHistory(Data.Tables[0], urlPathToInfoPictures),
                Departments = GetDepartments(Data.Tables[1], urlPathToInfoPictures),
                Educations = GetEducations(Data.Tables[2], urlPathToInfoPictures)
            };

            return SchoolInformation;
        }
        /// <summary>
        /// Uses only the first published history row; an empty table gives null.
        /// </summary>
        private static Models.SchoolInformation.HistoryItem GetHistory(DataTable dataTable, string picturePath)
        {

            if (dataTable.Rows.Count == 0) return null;
            var History = new Models.SchoolInformation.HistoryItem
            {
                Description = dataTable.Rows[0]["Description"].ToString()
            };

            string PrivatePath;
            PrivatePath = AppContext.BaseDirectory;
            // History pictures use fixed file names, so every history row shares the same images.
            if (System.IO.File.Exists($@"{PrivatePath}\..\App\InfoPictures\history_Small.jpg"))
            {
                History.ImageUrlSmall = picturePath + $"history_Small.jpg";
            }

            if (System.IO.File.Exists($@"{PrivatePath}\..\App\InfoPictures\history_Large.jpg"))
            {
                History.ImageUrlLarge = picturePath + $"history_Large.jpg";
            }

            return History;
        }

        /// <summary>
        /// Maps each published department row and adds picture URLs when files named
        /// d{ID}_Small.jpg or d{ID}_Large.jpg exist.
        /// </summary>
        private static List<Models.SchoolInformation.DepartmentItem> GetDepartments(DataTable dataTable, string urlPathToInfoPictures)
        {
            var Departments = new List<Models.SchoolInformation.DepartmentItem>();

            foreach (DataRow row in dataTable.Rows)
            {
                Models.SchoolInformation.DepartmentItem Department = new Models.SchoolInformation.DepartmentItem
                {
                    Name = row["Name"].ToString(),
                    PhoneNumber = row["PhoneNumber"].ToString(),
                    Address = row["Address"].ToString(),
                    PostalCode = row["PostalCode"].ToString(),
                    City = row["City"].ToString(),
                    Email = row["Email"].ToString(),
                    Twitter = row["Twitter"].ToString(),
                    Facebook = row["Facebook"].ToString(),
                    Website = row["Website"].ToString(),
                    ShortDescription = row["ShortDescription"].ToString()
                };

                int DepartmentID = (int)row["ID"];
                // An ID of 0 skips the picture lookup.
                if (DepartmentID != 0)
                {
                    string PrivatePath;
                    PrivatePath = AppContext.BaseDirectory;

                    if (System.IO.File.Exists(PrivatePath + @"\..\App\InfoPictures\d" + DepartmentID.ToString() + "_Small.jpg"))
                    {
                        Department.ImageUrlSmall = urlPathToInfoPictures + $"d" + DepartmentID.ToString() + "_Small.jpg";
                    }

                    if (System.IO.File.Exists(PrivatePath + @"\..\App\InfoPictures\d" + DepartmentID.ToString() + "_Large.jpg"))
                    {
                        Department.ImageUrlLarge = urlPathToInfoPictures + $"d" + DepartmentID.ToString() + "_Large.jpg";
                    }
                }



                Departments.Add(Department);

            }
            return Departments;
        }

        /// <summary>
        /// Maps each published education row; ParentId is cast directly, so a DBNull value throws.
        /// </summary>
        private static List<Models.SchoolInformation.EducationItem> GetEducations(DataTable dataTable, string urlPathToInfoPictures)
        {
            var Educations = new List<Models.SchoolInformation.EducationItem>();

            foreach (DataRow row in dataTable.Rows)
            {
                var Education = new Models.SchoolInformation.EducationItem
                {
                    Id = (int)row["ID"],
                    Name = row["Name"].ToString(),
                    Headline = row["Headline"].ToString(),
                    ShortDescription = row["ShortDescription"].ToString(),
                    ParentId = (int)row["ParentId"]
                };

                // The education's own ID names its pictures, e{ID}_Small.jpg and e{ID}_Large.jpg,
                // kept apart from department pictures by the prefix.
                int DepartmentID = (int)row["ID"];
                if (DepartmentID != 0)
                {
                    string PrivatePath;
                    PrivatePath = AppContext.BaseDirectory;

                    if (System.IO.File.Exists(PrivatePath + @"\..\App\InfoPictures\e" + DepartmentID.ToString() + "_Small.jpg"))
                    {
                        Education.ImageUrlSmall = urlPathToInfoPictures + $"e" + DepartmentID.ToString() + "_Small.jpg";
                    }

                    if (System.IO.File.Exists(PrivatePath + @"\..\App\InfoPictures\e" + DepartmentID.ToString() + "_Large.jpg"))
                    {
                        Education.ImageUrlLarge = urlPathToInfoPictures + $"e" + DepartmentID.ToString() + "_Large.jpg";
                    }
                }

                Educations.Add(Education);

            }
            return Educations;
        }
    }
}
