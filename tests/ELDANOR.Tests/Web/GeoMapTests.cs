/*
 * Renders the geo map with two located students and follows the Leaflet calls made through JS
 * interop: the map is created on the "geo-map" element and each shown student becomes one
 * addMarker call. Unticking a postal code adds the remaining markers again, so the invocation
 * count grows across renders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using ELDANOR.Data.Models.Absence;
using Xunit;

namespace ELDANOR.Tests.Web
{
    // The geo map page: a marker per located student on the Leaflet map, filtered by postal code.
    public class GeoMapTests : WebTestBase
    {
        [Fact]
        public async Task GeoMap_marks_each_student_and_filters_by_postal_code()
        {
            Answers["school/GetGeoMap"] = new List<UserLocation>
            {
                new() { sli_id = 7, fullName = "Sara Elev", city = "Aarhus C", zip = "8000", latitude = 56.15, longtitude = 10.2, minutes = 400, absence = 40 },
                new() { sli_id = 8, fullName = "Bo Elev", city = "Aarhus N", zip = "8200", latitude = 56.18, longtitude = 10.19, minutes = 400, absence = 100 }
            };
            await StartAsync();

            var cut = Render<AttendanceStatistics.Web.Pages.GeoMap>();
            cut.WaitForAssertion(() => Assert.Equal(2, JSInterop.Invocations["leafletInterop.addMarker"].Count));
            Assert.Contains("Bo Elev", cut.Find("tbody").TextContent);
            Assert.Equal("geo-map", JSInterop.Invocations["leafletInterop.initMap"].Single().Arguments[0]);

            cut.FindAll(".zip-checkbox input")[1].Change(false);

            // Invocations add up: two markers from the first render plus one for Sara, the only
            // student left once zip 8200 is unticked, give 3.
            cut.WaitForAssertion(() => Assert.Equal(3, JSInterop.Invocations["leafletInterop.addMarker"].Count));
            Assert.Contains("Sara Elev", (string)JSInterop.Invocations["leafletInterop.addMarker"].Last().Arguments[3]);
            Assert.Contains(Requests, r => r.StartsWith("school/GetGeoMap?startDate=2026-01-01&endDate=2026-12-31"));
        }
    }
}
