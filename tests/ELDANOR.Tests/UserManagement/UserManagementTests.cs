/*
 * Tests the UserManagement helper class: password generation against counts per character class,
 * the reversible password cipher and its stored text form, number checks, mapping .NET types to
 * SQL type names, chunking, XML round trips, elapsed time, phone number normalisation, reading
 * IniFiles.json, and running a job once per configured ini file. xUnit creates a new class
 * instance for each test, so changes to properties such as Path or EnCryptedKey on um do not carry
 * over between tests. Tests that touch files work in a new temporary directory.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELDANOR.Common.IniFileSettings;
using Xunit;
using UM = UserManagement.UserManagement;

namespace ELDANOR.Tests.UserManagementTests
{
    public class UserManagementTests
    {
        private readonly UM um = new UM();

        [Theory]
        [InlineData(8, 8, 2, 2, 2, 2)]
        [InlineData(10, 16, 3, 1, 4, 0)]
        [InlineData(4, 4, 0, 4, 0, 0)]
        public void GeneratePasswordMeetsEachCount(int min, int max, int upper, int lower, int digits, int other)
        {
            // Each row sets a length range and a minimum count per character class; the loop
            // repeats generation because the output is random.
            var opts = new global::UserManagement.PasswordOptions { MinimumLength = min, MaximumLength = max, RequireUppercaseCount = upper, RequireLowercaseCount = lower, RequireDigitCount = digits, RequireNonAlphanumericCount = other };
            for (int i = 0; i < 20; i++)
            {
                var pwd = um.GeneratePassword(opts);
                Assert.InRange(pwd.Length, min, max);
                // Counts are checked as minimums, since free positions may add more of any class,
                // and every character must come from the option's full character set.
                Assert.True(pwd.Count(opts.Uppercase.Contains) >= upper, pwd);
                Assert.True(pwd.Count(opts.Lowercase.Contains) >= lower, pwd);
                Assert.True(pwd.Count(opts.Digit.Contains) >= digits, pwd);
                Assert.True(pwd.Count(opts.NonAlphanumeric.Contains) >= other, pwd);
                Assert.All(pwd, c => Assert.Contains(c, opts.allChars));
            }
        }

        [Fact]
        public void GeneratePasswordRefusesMoreRequiredCharsThanTheLength()
        {
            var opts = new global::UserManagement.PasswordOptions { MinimumLength = 3, MaximumLength = 3, RequireDigitCount = 2, RequireUppercaseCount = 2 };
            // Four required characters cannot fit in a length of three, so the generator must
            // refuse with ArgumentException.
            Assert.Throws<ArgumentException>(() => um.GeneratePassword(opts));
        }

        [Fact]
        public void DBPasswordRoundTripsThroughCryptVBS()
        {
            um.EnCryptedKey = "SecretKey1"; // even length: the stored form that the cipher gives
            // The stored form is the space-separated decimal character codes, as AB becoming 65 66
            // below shows.
            Assert.Equal("34 21 65 21", um.EnCryptPasswordToDBString(um.CryptVBS("Pa$$", "SecretKey1")));
            Assert.Equal("Pa$$", um.DeCryptPasswordFromDBString("34 21 65 21"));
            um.EnCryptedKey = "Odd";        // odd length: the key position must wrap, not read past the key's end
            // Non-ASCII letters are included so the round trip also covers characters above 127.
            var dbString = um.EnCryptPasswordToDBString(um.CryptVBS("Pa$$w0rd æø", "Odd"));
            Assert.Equal("Pa$$w0rd æø", um.DeCryptPasswordFromDBString(dbString));
            Assert.Equal("65 66", um.EnCryptPasswordToDBString("AB"));
            // A blank stored string decodes to an empty password.
            Assert.Equal("", um.DeCryptPasswordFromDBString(" "));
        }

        /// <summary>
        /// IsNumber accepts decimal text and text with a leading plus; IsNumeric also accepts hex
        /// and boolean text; OnlyDigits holds only for plain digits, so 12.5 and +4512345678 fail
        /// it, and 12a fails all three.
        /// </summary>
        [Theory]
        [InlineData("12.5", true, true, false)]
        [InlineData("+4512345678", true, true, false)]
        [InlineData("12345", true, true, true)]
        [InlineData("0x1F", false, true, false)]
        [InlineData("true", false, true, false)]
        [InlineData("12a", false, false, false)]
        public void NumberChecks(string value, bool isNumber, bool isNumeric, bool onlyDigits)
        {
            Assert.Equal(isNumber, um.IsNumber(value));
            Assert.Equal(isNumeric, um.IsNumeric(value));
            Assert.Equal(onlyDigits, um.OnlyDigits(value));
        }

        /// <summary>
        /// The optional second argument turns off the decimal point, so 1.5 then counts as not a
        /// number.
        /// </summary>
        [Fact]
        public void IsNumberCanRefuseTheDecimalPoint() => Assert.False(um.IsNumber("1.5", false));

        /// <summary>
        /// Length 0 gives the default size 100 and -1 gives Max; a length on a date has no effect,
        /// a nullable int with notNull still gives plain Int, and a default is quoted after Not
        /// Null.
        /// </summary>
        [Theory]
        [InlineData(typeof(string), false, 0, "", "NvarChar(100)")]
        [InlineData(typeof(string), true, -1, "", "NvarChar(Max) Not Null")]
        [InlineData(typeof(int?), true, 0, "", "Int")]
        [InlineData(typeof(DateTime), false, 1, "", "Date")]
        [InlineData(typeof(bool), true, 0, "False", "Bit Not Null Default('False')")]
        public void ConvertDotNetTypeToSQLTypeWithLengthAndNulls(Type type, bool notNull, int length, string def, string expected)
        {
            Assert.Equal(expected, um.ConvertDotNetTypeToSQLType(type, notNull, length, def));
        }

        [Fact]
        public void ConvertDotNetTypeToSQLTypeShortFormAndUnknownType()
        {
            // Without length or null arguments only the base type name is returned; a nullable
            // type maps like its underlying type, and a type with no mapping throws a plain
            // Exception.
            Assert.Equal("NvarChar", um.ConvertDotNetTypeToSQLType(typeof(string)));
            Assert.Equal("DateTimeOffset", um.ConvertDotNetTypeToSQLType(typeof(DateTimeOffset?)));
            Assert.Throws<Exception>(() => um.ConvertDotNetTypeToSQLType(typeof(Uri)));
        }

        [Fact]
        public void ChunkifyHelpersSplitIntoChunksOfTheGivenSize()
        {
            var table = new DataTable();
            table.Columns.Add("A", typeof(int));
            for (int i = 0; i < 5; i++) table.Rows.Add(i);
            // Five rows in chunks of two give sizes 2, 2 and 1, and the second row of the second
            // chunk holds 3, so row order is kept.
            Assert.Equal(new[] { 2, 2, 1 }, UM.ChunkifyDataTable(table, 2).Select(c => c.Count));
            Assert.Equal(3, (int)UM.ChunkifyDataTable(table, 2)[1][1]["A"]);
            Assert.Equal(new[] { new List<int> { 1, 2, 3 }, new List<int> { 4 } }, UM.ChunkifyList(new List<int> { 1, 2, 3, 4 }, 3));
            Assert.Equal(new[] { new List<int> { 1, 2 }, new List<int> { 3, 4 } }, UM.ChunkifyIEnumerable(Enumerable.Range(1, 4), 2));
            // An empty list yields no chunks, not one empty chunk.
            Assert.Empty(UM.ChunkifyList(new List<int>(), 3));
        }

        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        [Fact]
        public void ObjectToXmlAndBackToClass()
        {
            // The ampersand must be escaped in the XML and restored when converting back.
            var xml = um.ConvertObjectToXmlString(new Person { Name = "Ann & Bo", Age = 7 });
            Assert.Contains("<Name>Ann &amp; Bo</Name>", xml);
            var back = (Person)um.ConvertToClass(xml, new Person());
            Assert.Equal("Ann & Bo", back.Name);
            Assert.Equal(7, back.Age);
            // The third argument leaves out namespace declarations, and the result must still
            // convert back.
            var noNs = um.ConvertObjectToXmlString(new Person { Name = "x" }, null, true);
            Assert.DoesNotContain("xmlns", noNs);
            Assert.Equal("x", ((Person)um.ConvertToClass(noNs, new Person())).Name);
        }

        [Fact]
        public void GetElapsedTimeFormatsHoursMinutesSeconds()
        {
            var start = new DateTime(2024, 1, 1, 8, 0, 0);
            // A span of 2 h 5 min 9 s is written as 02:05:09, with two digits per part.
            Assert.Equal("02:05:09", um.GetElapsedTime(start, start.AddHours(2).AddMinutes(5).AddSeconds(9)));
        }

        /// <summary>
        /// With CountryCode 45 and a local length of 8, the local prefix is removed in both its +
        /// and 00 forms, together with spaces; a foreign number keeps its code, with 00 in front
        /// only when addCountryCode is set, and a local number gets no prefix.
        /// </summary>
        [Theory]
        [InlineData("+45 12 34 56 78", false, "12345678")]
        [InlineData("004512345678", false, "12345678")]
        [InlineData("+46123456789", true, "0046123456789")]
        [InlineData("+46123456789", false, "46123456789")]
        [InlineData("12345678", true, "12345678")]
        public void SMSStripLocalCountryCode(string number, bool addCountryCode, string expected)
        {
            um.CountryCode = "45";
            um.LocalNumberLength = 8;
            Assert.Equal(expected, um.SMSStripLocalCountryCode(number, addCountryCode));
        }

        /// <summary>
        /// Each call makes a new temporary directory and returns it with a trailing separator,
        /// because the tests build file paths by appending names to um.Path.
        /// </summary>
        private static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "umtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// The JSON holds an entry with no Description, which is kept, and an entry with an empty
        /// Name, which is dropped; of the two concurrency entries, only the one with a ProgramName
        /// is kept.
        /// </summary>
        private const string IniJson = @"{
  // comments are allowed
  ""IniFiles"": [
    { ""Name"": ""SchoolA"", ""FileName"": ""a.ini"", ""Description"": ""School A"" },
    { ""Name"": ""SchoolB"", ""FileName"": ""b.ini"" },
    { ""Name"": """", ""FileName"": ""c.ini"" }
  ],
  ""Concurrency"": [ { ""ProgramName"": ""*"", ""MaxConcurrency"": 1 }, { ""ProgramName"": """", ""MaxConcurrency"": 3 } ]
}";

        [Fact]
        public async Task GetIniFilesReadsIniFilesJsonAndDropsIncompleteEntries()
        {
            um.Path = NewDir();
            // With no IniFiles.json in the directory the result still holds one entry, with an
            // empty name.
            var none = await um.GetIniFiles();
            Assert.Single(none.IniFiles);
            Assert.Equal("", none.IniFiles[0].Name);

            File.WriteAllText(um.Path + "IniFiles.json", IniJson);
            var setting = await um.GetIniFiles();
            Assert.Equal(new[] { "SchoolA", "SchoolB" }, setting.IniFiles.Select(x => x.Name));
            Assert.Equal("a.ini", setting.IniFiles[0].FileName);
            Assert.Equal("*", Assert.Single(setting.Concurrency).ProgramName);
        }

        public class Job
        {
            /// <summary>
            /// Ran is static because RunInstances builds the Job instances itself from the type; a
            /// concurrent bag accepts adds from runs that may overlap.
            /// </summary>
            public static ConcurrentBag<string> Ran = new ConcurrentBag<string>();
            private readonly IniFile iniFile;
            /// <summary>
            /// RunInstances must construct each job with the IniFile it is running for.
            /// </summary>
            public Job(IniFile iniFile) { this.iniFile = iniFile; }
            public async Task Run()
            {
                await Task.Delay(10);
                Ran.Add(iniFile.Name + ":" + iniFile.FileName);
            }
        }

        [Fact]
        public async Task RunInstancesRunsTheJobOncePerIniFile()
        {
            um.Path = NewDir();
            um.ScriptName = "umtestjob";
            File.WriteAllText(um.Path + "IniFiles.json", IniJson);
            // The static bag is cleared first so that entries from earlier runs are not counted.
            Job.Ran.Clear();

            await um.RunInstances(typeof(Job), false);

            // The entries are sorted before comparing because the order in which runs finish is
            // not fixed, and the entry with an empty name must not run.
            Assert.Equal(new[] { "SchoolA:a.ini", "SchoolB:b.ini" }, Job.Ran.OrderBy(x => x));
            // The log, named after ScriptName, must show the start-up line and the instance by its
            // Description, and LogFile must be null once the run is over.
            var log = File.ReadAllText(um.Path + "umtestjob.log");
            Assert.Contains("Program Starting", log);
            Assert.Contains("Run instance = School A", log);
            Assert.Null(um.LogFile);
        }
    }
}
