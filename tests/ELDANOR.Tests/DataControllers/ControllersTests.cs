/*
 * Checks helper and data-layer code in the ELDANOR controllers with fixed inputs, without a real
 * database. Database-backed methods get a TableConnection that is built from canned result tables,
 * and the tests then read the SQL text it recorded in Statements. The other tests call static
 * helpers directly. These include enum filtering by licence and user type, translation XML
 * parsing, image header checks, notification tag strings and parking provider lookup. Licence
 * signature checking is reached through reflection because the method is non-public.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using ELDANOR.API;
using ELDANOR.Common;
using ELDANOR.Data.Controllers;
using ELDANOR.Data.Controllers.Absence;
using ELDANOR.Data.Controllers.Extensions;
using ELDANOR.Data.Controllers.Localization;
using ELDANOR.Data.Controllers.Notifications;
using ELDANOR.Licenses;
using Xunit;
using ParkingType = ELDANOR.Common.Parking;

namespace ELDANOR.Tests.DataControllers
{
    /// <summary>
    /// Each test builds its own inputs, including its own TableConnection, so the tests share no
    /// state and can run in any order.
    /// </summary>
    public class ControllersTests
    {
        [Fact]
        public void EnumHelper_FiltersMenuByLicenceAndUserType()
        {
            // An employee holding App_Basic and Student_Card should see only the menu items whose
            // attributes allow both that licence set and that user type.
            var menu = EnumHelper.GetEnumsBasedOnAttributes(typeof(App.MenuType),
                new List<LicenseTypes> { LicenseTypes.App_Basic, LicenseTypes.Student_Card }, new List<UserTypes> { UserTypes.Employee });

            Assert.Contains(App.MenuType.News, menu.Cast<App.MenuType>());
            Assert.Contains(App.MenuType.EmployeeCard, menu.Cast<App.MenuType>());
            Assert.DoesNotContain(App.MenuType.Grades, menu.Cast<App.MenuType>());           // students only
            Assert.DoesNotContain(App.MenuType.StudentCard, menu.Cast<App.MenuType>());      // students only
            Assert.DoesNotContain(App.MenuType.AbsenceRegistration, menu.Cast<App.MenuType>()); // App_Absence
            // Called with only the enum type and no licence or user-type lists, the helper applies
            // no filter, so it returns every MenuType value.
            Assert.Equal(Enum.GetValues(typeof(App.MenuType)).Length, EnumHelper.GetEnumsBasedOnAttributes(typeof(App.MenuType)).Count);
        }

        [Fact]
        public void GetMenuOrder_WithoutMenuEntries_GivesTheUserTypesMenu()
        {
            // A single Student row with null AppMenus_ID and SortOrder stands for a user type with
            // no configured menu entries, so GetMenuOrder must fall back to the user type's
            // default menu.
            var conn = new TableConnection(TableConnection.Table(new[] { "UserTypes_ID", "AppMenus_ID", "SortOrder" },
                new object[] { (int)UserTypes.Student, DBNull.Value, DBNull.Value }));

            var menu = ELDANOR.Data.Controllers.App.Menu.GetMenuOrder(conn, "s1", new LicenseManager());

            Assert.Contains(App.MenuType.Grades, menu);
            Assert.DoesNotContain(App.MenuType.EmployeeCard, menu);
        }

        [Fact]
        public void EnumHelper_FillDictWithEnums_UsesDescriptions()
        {
            // Only the two licensed parking types come back, keyed by their int value. QPark maps
            // to "Q-Park" rather than its member name, which shows the text comes from the
            // description and not from ToString.
            var parking = EnumHelper.FillDictWithEnums(typeof(ParkingType), new List<LicenseTypes> { LicenseTypes.QPark, LicenseTypes.COPARK });
            Assert.Equal(new Dictionary<int, string> { { (int)ParkingType.QPark, "Q-Park" }, { (int)ParkingType.COPARK, "COPARK" } }, parking);
        }

        [Fact]
        public void LoadTranslation_ReadsCultureAndEntries()
        {
            var translation = TranslationsManager.LoadTranslation("<root culture=\"da-DK\"><entry key=\"Absence\"> Fravær </entry><entry key=\"Late\">For sent</entry></root>");
            Assert.Equal("da-DK", translation.Culture);
            Assert.Equal("Fravær", translation.Entries["Absence"]);
            Assert.Equal(2, translation.Entries.Count);
        }

        /// <summary>
        /// Three rejected shapes: a root element with another name, a root with no entries, and two
        /// entries sharing key "a".
        /// </summary>
        [Theory]
        [InlineData("<translations culture=\"da\"><entry key=\"a\">b</entry></translations>")]
        [InlineData("<root culture=\"da\"></root>")]
        [InlineData("<root culture=\"da\"><entry key=\"a\">b</entry><entry key=\"a\">c</entry></root>")]
        public void LoadTranslation_RejectsInvalidFiles(string xml)
        {
            Assert.Throws<XmlException>(() => TranslationsManager.LoadTranslation(xml));
        }

        [Theory]
        [InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0, 0, 0 }, true)]
        [InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, true)]
        [InlineData(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 0, 0 }, true)]
        [InlineData(new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D, 0x31, 0x2E, 0x37 }, false)]
        [InlineData(new byte[] { 0xD8, 0xFF, 0, 0, 0, 0, 0, 0 }, false)]
        public void IsImage_RecognisesImageHeaders(byte[] bytes, bool expected)
        {
            var stream = new MemoryStream(bytes);
            Assert.Equal(expected, bytes.IsImage());
            Assert.Equal(expected, stream.IsImage());
            Assert.True(stream.CanRead);
        }

        [Fact]
        public void NotificationTags_NameCustomerAndTarget()
        {
            // Each tag joins the customer id, the tag kind and the target with '#'. A broadcast
            // tag has no target part.
            Assert.Equal("12#user#s1", NotificationManager.UsernameTag(12, "s1"));
            Assert.Equal("12#location#3", NotificationManager.LocationTag(12, 3));
            Assert.Equal("12#broadcast", NotificationManager.BroadcastTag(12));
        }

        [Fact]
        public void AbsenceViewLog_UpdatesOrInsertsEscapedView()
        {
            // Single quotes in the login and event id are doubled inside the SQL literals, and the
            // server id 4 is written unquoted. An UPDATE runs first, and the INSERT runs only when
            // it touched no row.
            string sql = Registration.AbsenceViewLog("o'b", "E'1", 4);
            Assert.Contains("WHERE viewed_by = 'o''b' AND viewed_domain = @UserDomain AND SkemaBegivenhed_ID = 'E''1' and SkemaBrikkerAdminServers_ID = 4", sql);
            Assert.Contains("If @@ROWCOUNT = 0", sql);
            Assert.Contains("VALUES('o''b', @UserDomain, 'E''1', 4, @GetDate, @GetDate)", sql);
        }

        [Fact]
        public async Task AbsenceUsersForTimetableId_GivesEachNoteAndSmsOnce()
        {
            // A student on the lesson with two notes and two SMS: the query puts the notes on rows of kind 1 and the SMS on rows of kind 2.
            var at = new DateTime(2026, 3, 9, 8, 0, 0);
            // Builds one joined row for a student. A blank note gives null note date, time and
            // type, and a blank sms gives null keyword and timestamps, like rows from a left join
            // that found nothing.
            object[] Row(string note, string sms, string login = "s1") => new object[] { 7, login, "Anna", "Hansen", 0, 2, true, "", note,
                note == "" ? DBNull.Value : at, note == "" ? DBNull.Value : at, note == "" ? DBNull.Value : 1, "t1", "skole",
                sms, sms == "" ? DBNull.Value : "FRAV", sms == "" ? DBNull.Value : at, sms == "" ? DBNull.Value : at, "", DBNull.Value };
            // The first table answers the start-date lookup and the second holds the joined
            // student rows. s1 has four rows and s2 has two, so a correct reader must group them
            // per student.
            var conn = new TableConnection(
                TableConnection.Table(new[] { "RealStartDate" }, new object[] { DateTime.Today }),
                TableConnection.Table(new[] { "SLI_ID", "SLI_ID_Student", "GivenName", "SurName", "toolate", "status", "AllowChange", "StudentReason",
                    "note", "note_date", "note_time", "note_type", "owner", "ownerdomain", "sms", "sms_keyword", "sms_receivetimestamp", "sms_validtimestamp",
                    "Absence_AdminAbsentNotices_Message", "Absence_AdminAbsentNotices_ID" },
                    Row("Syg", ""), Row("Gik hjem", ""), Row("", "Syg i dag"), Row("", "Hos tandlæge"), Row("Gik hjem", "", "s2"), Row("", "Hos tandlæge", "s2")));

            // students[0] is s1, whose rows come first. Each note and SMS must appear once and in
            // row order, even though each row carries only one of them.
            var students = await Registration.GetAbsenceUsersForTimetableId(conn, "E1", 1);
            var student = students[0];

            // Statements[1] is the second statement executed, the student query, so these asserts
            // pin its join on row kind.
            Assert.Contains("Left Join Absence_Notes On (RowKinds.Kind = 1)", conn.Statements[1]);
            Assert.Contains("Left Join Absence_SMS On (RowKinds.Kind = 2)", conn.Statements[1]);
            Assert.Equal(new[] { "Syg", "Gik hjem" }, student.Notes.Select(n => n.NoteMessage));
            Assert.Equal(new[] { "Syg i dag", "Hos tandlæge" }, student.TextMessages.Select(m => m.SmsMessage));
            Assert.Equal("Gik hjem", Assert.Single(students[1].Notes).NoteMessage);
            Assert.Equal("Hos tandlæge", Assert.Single(students[1].TextMessages).SmsMessage);

            // A lesson with no row in the new-entries table has no start date: it gives no students, and no error.
            var unplanned = new TableConnection(TableConnection.Table(new[] { "RealStartDate" }), TableConnection.Table(new[] { "SLI_ID" }));
            // Both canned tables are empty, so the start-date query returns no row.
            Assert.Empty(await Registration.GetAbsenceUsersForTimetableId(unplanned, "E2", 1));
        }

        [Fact]
        public void SaveUserInfo_ListsTheGivenFieldsWithoutATrailingComma()
        {
            // No tables are given because SaveUserInfo only writes. Single() then requires that
            // exactly one statement was sent.
            var conn = new TableConnection();

            Userinfo.SaveUserInfo(conn, new ELDANOR.Data.Models.UserInfoItem { Username = "s1", PrivateMobilePhone = "12345678" }, exportToAdminSystem: true, userInfoLicense: true);

            // Line endings are normalised so the multi-line asserts hold on either newline style.
            var sql = conn.Statements.Single().Replace("\r\n", "\n");
            // Only Username and PrivateMobilePhone were set, so the update and insert column lists
            // must hold just those. The last item must come straight before the closing part, with
            // no comma.
            Assert.Contains("PrivateMobilePhone = @PrivateMobilePhone\nWhere UserName = @Username", sql);
            Assert.Contains("UserName,\nPrivateMobilePhone\n)", sql);
            Assert.Contains("@Username,\n@PrivateMobilePhone\n)", sql);
        }

        [Theory]
        [InlineData(ParkingType.CityParking, typeof(ParkingBase.CityParking))]
        [InlineData(ParkingType.ParkZone, typeof(ParkingBase.ParkZone))]
        [InlineData(ParkingType.Apcoa, typeof(ParkingBase.Apcoa))]
        [InlineData(ParkingType.QPark, typeof(ParkingBase.QPark))]
        [InlineData(ParkingType.COPARK, typeof(ParkingBase.COPARK))]
        public void Parking_HandsCreateToTheProviderSystemTypeNames(ParkingType systemType, Type provider)
        {
            // GetCreate returns a delegate, and the type declaring its method shows which provider
            // class handles that system type.
            Assert.Equal(provider, ELDANOR.API.Parking.GetCreate(systemType).Method.DeclaringType);
        }

        [Fact]
        public void Parking_RejectsUnknownSystemType()
        {
            // GetCreate and GetDelete both throw NotSupportedException for this cast value instead
            // of returning a delegate.
            Assert.Throws<NotSupportedException>(() => ELDANOR.API.Parking.GetCreate((ParkingType)99));
            Assert.Throws<NotSupportedException>(() => ELDANOR.API.Parking.GetDelete((ParkingType)99));
        }

        [Fact]
        public void LicenceKeySignedByAnotherKeyIsRefused()
        {
            const string text = "CustomerID=1\nApp_Basic";
            // A fresh 2048-bit RSA key signs the licence text with SHA512 and PKCS#1 padding. The
            // signature is well formed but comes from a key other than the one the manager
            // verifies with.
            using var rsa = System.Security.Cryptography.RSA.Create(2048);
            var forged = Convert.ToBase64String(rsa.SignData(System.Text.Encoding.UTF8.GetBytes(text),
                System.Security.Cryptography.HashAlgorithmName.SHA512, System.Security.Cryptography.RSASignaturePadding.Pkcs1));
            // VerifySignedHash is non-public and static, so reflection finds it and Invoke is
            // called with a null target. Its result must be false for the forged signature.
            var verify = typeof(LicenseManager).GetMethod("VerifySignedHash", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            Assert.False((bool)verify.Invoke(null, new object[] { text, forged, 4 }));
        }
    }
}
