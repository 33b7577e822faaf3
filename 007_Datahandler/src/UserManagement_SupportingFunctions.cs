/*
 * Holds general helpers for the class: the number-string password format and its XOR transform,
 * numeric checks, time formatting, XML escaping and XmlSerializer round trips, phone number
 * normalisation, and bulk inserts. DeCryptPasswordFromDBString turns the space-separated character
 * codes back into text and then XORs that text through CryptVBS with EnCryptedKey. PerformSQLAsync
 * logs the start, maps DataTable columns to database columns, bulk-copies the rows over its own
 * connection, logs the elapsed time and empties the DataTable. PerformSQL wraps it for synchronous
 * callers.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Utilities;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Writes each character as its decimal code, separated by single spaces. For example, "Ab"
        /// becomes "65 98", and an empty password gives "".
        /// </summary>
        public string EnCryptPasswordToDBString(string Password)
        {
            var Result = "";
            var L = Password.Length;
            for (var x = 0; x < L; x++)
            {
                Result += " " + (int)Password[x];
            }

            Result = Result.Trim();
            return Result;
        }

        public string DeCryptPasswordFromDBString(string EnCryptedPassword)
        {
            var Result = "";

            if (string.IsNullOrWhiteSpace(EnCryptedPassword)) return Result;

            // Each token must be an integer, so a non-numeric token makes Convert.ToInt32 throw.
            var Split_Arr = EnCryptedPassword.Trim().Split(new[] { " " }, StringSplitOptions.None);
            foreach (var splitted in Split_Arr)
            {
                Result += ((char)Convert.ToInt32(splitted)).ToString();
            }

            return CryptVBS(Result, EnCryptedKey);
        }

        /// <summary>
        /// XORs each character with one key character, so applying it twice with the same key gives
        /// back the input. The key index advances by 2 each step; with a 4-character key,
        /// characters 0, 1, 2 use key positions 3, 1, 3. An empty key throws DivideByZeroException
        /// from the modulo.
        /// </summary>
        public string CryptVBS(string Text, string Key)
        {
            var KeyPos = 0;
            var PasswordLength = Key.Length;
            var TextLength = Text.Length;
            var Result = "";
            for (var x = 0; x < TextLength; x++)
            {
                KeyPos = ((KeyPos + 2) % PasswordLength);
                var Org = Text[x];
                var Byt = Key[(KeyPos + 1) % PasswordLength];
                var Enc = (char)(Org ^ Byt);
                Result += Enc;
            }

            return Result;
        }

        /// <summary>
        /// Accepts digits, '+', '-' and, if allowed, '.' at any position and in any count. "--1.2."
        /// passes, and an empty string returns true because the loop never runs.
        /// </summary>
        public bool IsNumber(string expression, bool AllowDecimalPoint = true)
        {
            foreach (var c in expression)
            {
                if (char.IsNumber(c)) continue;
                if (c == '+') continue;
                if (c == '-') continue;
                if (AllowDecimalPoint)
                {
                    if (c == '.') continue;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Whitespace or null returns false first, so the else branch below is never reached. The
        /// invariant-culture parse with NumberStyles.Any accepts values such as " 1,000.5 ". Hex
        /// with a 0x or &amp;H prefix is also accepted, and so are "true" and "false".
        /// </summary>
        public bool IsNumeric(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression)) return false;

            double number;
            long HexNumber;
            if (expression != null)
            {
                if (double.TryParse(expression, NumberStyles.Any, CultureInfo.InvariantCulture,
                        out number)) return true;

                if (expression.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    if (long.TryParse(expression.Substring("0x".Length), NumberStyles.AllowHexSpecifier,
                            CultureInfo.InvariantCulture, out HexNumber)) return true;
                }
                else if (expression.StartsWith("&H", StringComparison.OrdinalIgnoreCase))
                {
                    if (long.TryParse(expression.Substring("&H".Length), NumberStyles.AllowHexSpecifier,
                            CultureInfo.InvariantCulture, out HexNumber)) return true;
                }
            }
            else
            {
                if (double.TryParse(expression, out number))
                {
                    return true;
                }
            }

            if (bool.TryParse(expression, out var boolean)) return true;

            return false;
        }

        /// <summary>
        /// \d matches any Unicode decimal digit, and an empty string fails because + needs at least
        /// one digit.
        /// </summary>
        public bool OnlyDigits(string input)
        {
            var regex = new Regex("^\\d+$");
            return regex.IsMatch(input);
        }

        /// <summary>
        /// Hours use TotalHours, so they are not wrapped at a day. For example, 1 day 2 h 3 min 4 s
        /// gives "26:03:04".
        /// </summary>
        public string GetElapsedTime(DateTime StartTime, DateTime EndTime)
        {
            TimeSpan elapsedTime = EndTime.Subtract(StartTime);
            return string.Format("{0:00}:{1:00}:{2:00}", (int)elapsedTime.TotalHours,
                (int)elapsedTime.TotalMinutes % 60, (int)elapsedTime.TotalSeconds % 60);
        }

        public string ConvertString2XML(string Str)
        {
            // Ampersands are escaped first, so the entities added by the later replacements are
            // not escaped a second time.
            Str = Str.Replace("&", "&amp;");
            Str = Str.Replace("\"", "&quot;");
            Str = Str.Replace("'", "&apos;");
            Str = Str.Replace("<", "&lt;");
            Str = Str.Replace(">", "&gt;");
            return Str;
        }

        public string ConvertXML2String(string XMLStr)
        {
            XMLStr = XMLStr.Replace("&quot;", "\"");
            XMLStr = XMLStr.Replace("&apos;", "'");
            XMLStr = XMLStr.Replace("&lt;", "<");
            XMLStr = XMLStr.Replace("&gt;", ">");
            // &amp; is decoded last, so "&amp;lt;" becomes "&lt;" rather than "<".
            XMLStr = XMLStr.Replace("&amp;", "&");
            return XMLStr;
        }

        public string ConvertObjectToXmlString(object objectToConvert, XmlWriterSettings Settings, bool RemoveXmlSerializerNamespaces)
        {
            var Result = "";
            using (var stream = new System.IO.MemoryStream())
            {
                var serializer = new XmlSerializer(objectToConvert.GetType());
                // A null Settings gets indented output, Encoding.Default and no declaration. A
                // passed-in Settings object is changed in place when its encoding is replaced
                // below.
                if (Settings == null)
                    Settings = new XmlWriterSettings
                    {
                        Indent = true, Encoding = Encoding.Default, OmitXmlDeclaration = true
                    };

                // UTF-8, UTF-32 and UTF-16 encodings are swapped for instances that emit no byte
                // order mark, so the decoded text below does not start with a BOM character.
                if (Settings.Encoding.EncodingName == Encoding.UTF8.EncodingName)
                {
                    Settings.Encoding = new UTF8Encoding(false); //Remove BOM
                }
                else if (Settings.Encoding.EncodingName == Encoding.UTF32.EncodingName)
                {
                    Settings.Encoding = new UTF32Encoding(false, false); //Remove BOM
                }
                else if (Settings.Encoding.EncodingName == Encoding.Unicode.EncodingName)
                {
                    Settings.Encoding = new UnicodeEncoding(false, false); //Remove BOM
                }

                var xmlWriter = XmlWriter.Create(stream, Settings);

                if (RemoveXmlSerializerNamespaces)
                {
                    var xmlNameSpace = new XmlSerializerNamespaces();
                    xmlNameSpace.Add("", "");
                    serializer.Serialize(xmlWriter, objectToConvert, xmlNameSpace);
                }
                else
                {
                    serializer.Serialize(xmlWriter, objectToConvert);
                }

                // GetBuffer with stream.Length skips the unused buffer capacity. The text is
                // re-parsed into an XElement, so the result is reformatted and has no XML
                // declaration.
                Result = System.Xml.Linq.XElement.Parse(Settings.Encoding.GetString(stream.GetBuffer(), 0, (int)stream.Length).Trim()).ToString();
            }

            return Result;
        }

        /// <summary>
        /// Serializes with default writer settings and then re-parses with XElement, so the
        /// returned text is indented and has no declaration.
        /// </summary>
        public string ConvertObjectToXmlString(object objectToConvert)
        {
            var serializer = new XmlSerializer(objectToConvert.GetType());
            var writer = new System.IO.StringWriter();
            var xmlWriter = XmlWriter.Create(writer);

            serializer.Serialize(xmlWriter, objectToConvert);
            return System.Xml.Linq.XElement.Parse(writer.ToString()).ToString();
        }

        /// <summary>
        /// The serializer type comes from the runtime type of the sample object, and the result is
        /// returned as object for the caller to cast. LoadXml runs first, so text that is not
        /// well-formed throws XmlException before deserialization.
        /// </summary>
        public object ConvertToClass(string XMLStr, object ObjectType)
        {
            var XMLResult = new XmlDocument();
            var serializer = new XmlSerializer(ObjectType.GetType());
            XMLResult.LoadXml(XMLStr);
            var reader = new System.IO.StreamReader(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(XMLStr)));
            return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Spaces are removed and a leading "+" or "00" is stripped. If the rest has the length of
        /// CountryCode plus LocalNumberLength, CountryCode is dropped; with "99" and 8, "+99 1234
        /// 5678" gives "12345678". If that length matches but the code differs, the space-stripped
        /// input is returned. Any other length returns the stripped number, prefixed with "00" only
        /// when it had a prefix and AddCountryCode is set.
        /// </summary>
        public string SMSStripLocalCountryCode(string SenderNumber, bool AddCountryCode)
        {
            var UsingCountryCode = false;
            SenderNumber = SenderNumber.Replace(" ", "");
            var number = SenderNumber;
            if (number.StartsWith("+"))
            {
                UsingCountryCode = true;
                number = number.Substring(1);
            }
            else if (number.StartsWith("00"))
            {
                number = number.Substring(2);
                UsingCountryCode = true;
            }

            if (number.Length == CountryCode.Length + LocalNumberLength)
            {
                if (number.Substring(0, CountryCode.Length) == CountryCode)
                {
                    SenderNumber = number.Substring(CountryCode.Length);
                }
            }
            else
            {
                SenderNumber = number;
                if (UsingCountryCode)
                {
                    if (AddCountryCode)
                    {
                        SenderNumber = "00" + SenderNumber;
                    }
                }
            }

            return SenderNumber;
        }

        /// <summary>
        /// Returns the smaller of length1 and the length of str2. A null str2 throws.
        /// </summary>
        public int LowestLength(int length1, string str2)
        {
            return length1 > str2.Length ? str2.Length : length1;
        }

        public void PerformSQL(DataTable resultTable, string DBTableName, string[] TableFieldNames, string AddOnLogLine = "")
        {
            // Runs the async version on a thread-pool thread and blocks until it ends. GetResult
            // rethrows the original exception rather than an AggregateException.
            Task.Run(async () => await PerformSQLAsync(resultTable, DBTableName, TableFieldNames, AddOnLogLine)).GetAwaiter().GetResult();
        }

        public async Task PerformSQLAsync(DataTable resultTable, string DBTableName, string[] TableFieldNames = null, string AddOnLogLine = "")
        {
            // An empty table returns before any log line is written or any connection is opened.
            if (resultTable.Rows.Count == 0) return;

            await Write2LogFileAsync("Insert start - " + DBTableName + (string.IsNullOrWhiteSpace(AddOnLogLine) ? "" : " - " + AddOnLogLine), "", false);

            if (TableFieldNames == null) TableFieldNames = await GetTableFieldNamesAsync(DBTableName);

            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            // SqlBulkCopy opens its own connection from the generated connection string and holds
            // a table lock during the copy, writing in batches of MaxSQLRows rows.
            var options = SqlBulkCopyOptions.TableLock;

            using (var bulkCopy = new SqlBulkCopy(GenerateConnectionString(""), options))
            {
                bulkCopy.BatchSize = MaxSQLRows;
                bulkCopy.DestinationTableName = DBTableName;
                bulkCopy.BulkCopyTimeout = CommandTimeOut;
                foreach (DataColumn mapping in resultTable.Columns)
                {
                    // Column names are matched case-insensitively and the database spelling is
                    // used. A DataTable column with no match throws before any row is sent.
                    var dbcol = TableFieldNames.FirstOrDefault(x => x.Equals(mapping.ColumnName, StringComparison.OrdinalIgnoreCase));
                    if (string.IsNullOrWhiteSpace(dbcol))
                    {
                        throw new Exception("Column not found = " + mapping.ColumnName);
                    }

                    bulkCopy.ColumnMappings.Add(mapping.ColumnName, dbcol);
                }

                try
                {
                    await bulkCopy.WriteToServerAsync(resultTable);
                }
                catch (SqlException ex)
                {
                    // Each server error is logged separately before the exception is rethrown
                    // unchanged.
                    foreach (SqlError err in ex.Errors)
                    {
                        await Write2LogFileAsync("("+GetActualAsyncMethodName("PerformSQLAsync") + ") Error", err.Message, true);
                    }

                    throw;
                }
            }

            stopWatch.Stop();
            // Get the elapsed time as a TimeSpan value.
            TimeSpan ts = stopWatch.Elapsed;
            // Format and display the TimeSpan value.
            string ElapsedTime = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);

            await Write2LogFileAsync("Insert stop - " + DBTableName + (string.IsNullOrWhiteSpace(AddOnLogLine) ? "" : " - " + AddOnLogLine) + " = " + ElapsedTime, "", false);
            // Rows are cleared only after a successful copy, so the caller can refill the same
            // DataTable. After a failure the rows are kept.
            resultTable.Rows.Clear();
        }
    }
}
