/*
 * Plots user locations as coloured circle markers on a JavaScript map reached through
 * leafletInterop functions, beside a checkbox list of postal codes with counts that filters those
 * markers. When a new Data list instance arrives, OnParametersSet rebuilds the postal-code counts,
 * resets the selection to all codes and flags a marker refresh. OnAfterRenderAsync then either
 * creates the map or redraws the markers. The checkbox and select/deselect handlers change
 * _selectedZips and redraw at once if the map already exists. When Data goes empty, the map
 * element leaves the markup, so the JavaScript map is disposed and the flag is cleared, letting it
 * be rebuilt when data returns.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AttendanceStatistics.Web.Localization;
using ELDANOR.Data.Models.Absence;
using Microsoft.JSInterop;
using System.Net;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;

namespace AttendanceStatistics.Web.Components.Charts
{
    public class GeoMap : ComponentBase, IAsyncDisposable
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        private TranslationService Localizer { get; set; } = null!;

        [Parameter]
        public List<UserLocation>? Data { get; set; }

        [Parameter]
        public string Title { get; set; } = "";

        /// <summary>
        /// Declared but never invoked here; markers carry only a popup.
        /// </summary>
        [Parameter]
        public EventCallback<UserLocation> OnLocationClick { get; set; }

        /// <summary>
        /// Becomes true only after initMap succeeds. It gates every marker redraw and the dispose
        /// call.
        /// </summary>
        private bool _mapInitialized = false;
        /// <summary>
        /// Set when new Data arrives and consumed by OnAfterRenderAsync once the map exists.
        /// InitializeMapAsync clears it because it draws the markers itself.
        /// </summary>
        private bool _needsMarkerUpdate = false;
        /// <summary>
        /// Maps each postal code to how many locations carry it, built in ascending code order; the
        /// checkbox list enumerates it.
        /// </summary>
        private Dictionary<string, int> _zipCodes = new();
        /// <summary>
        /// Postal codes whose markers are shown. Locations with a blank code bypass this set
        /// entirely.
        /// </summary>
        private HashSet<string> _selectedZips = new();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "geomap-container");
            __builder.AddAttribute(2, "b-ah322xmyff");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "geomap-title");
            __builder.AddAttribute(5, "b-ah322xmyff");
            __builder.AddContent(6, Title);
            __builder.CloseElement();
            // The filter panel and the #geo-map element exist only while there is data;
            // OnAfterRenderAsync relies on this to dispose and recreate the map.
            if (Data != null && Data.Any()) {
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "geomap-layout");
                __builder.AddAttribute(9, "b-ah322xmyff");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "zip-filter-panel");
                __builder.AddAttribute(12, "b-ah322xmyff");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "filter-header");
                __builder.AddAttribute(15, "b-ah322xmyff");
                __builder.OpenElement(16, "h4");
                __builder.AddAttribute(17, "b-ah322xmyff");
                __builder.AddContent(18, Localizer["FilterByPostalCode"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(19, "\n                    ");
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "filter-actions");
                __builder.AddAttribute(22, "b-ah322xmyff");
                __builder.OpenElement(23, "button");
                __builder.AddAttribute(24, "class", "btn-link");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(25, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SelectAllZipsAsync));
                __builder.AddAttribute(26, "b-ah322xmyff");
                __builder.AddContent(27, Localizer["SelectAll"]);
                __builder.CloseElement();
                __builder.AddMarkupContent(28, "\n                        ");
                __builder.AddMarkupContent(29, "<span class=\"separator\" b-ah322xmyff>|</span>\n                        ");
                __builder.OpenElement(30, "button");
                __builder.AddAttribute(31, "class", "btn-link");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(32, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DeselectAllZipsAsync));
                __builder.AddAttribute(33, "b-ah322xmyff");
                __builder.AddContent(34, Localizer["DeselectAll"]);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(35, "\n                ");
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "zip-list");
                __builder.AddAttribute(38, "b-ah322xmyff");
                // One labelled checkbox per postal code, followed by its location count.
                foreach (var zip in _zipCodes) {
                    __builder.OpenElement(39, "label");
                    __builder.AddAttribute(40, "class", "zip-checkbox");
                    __builder.AddAttribute(41, "b-ah322xmyff");
                    __builder.OpenElement(42, "input");
                    __builder.AddAttribute(43, "type", "checkbox");
                    // The checked state is one-way: the DOM follows _selectedZips on each render,
                    // and changes flow back only through onchange.
                    __builder.AddAttribute(44, "checked", _selectedZips.Contains(zip.Key));
                    __builder.AddAttribute(45, "aria-label", Localizer["FilterByPostalCode"] + ": " + zip.Key);
                    // The lambda captures this pass's zip.Key. A null event value is treated as
                    // unchecked.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(46, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => ToggleZipAsync(zip.Key, (bool)(e.Value ?? (object)false))));
                    __builder.AddAttribute(47, "b-ah322xmyff");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(48, "\n                            ");
                    __builder.OpenElement(49, "span");
                    __builder.AddAttribute(50, "class", "zip-label");
                    __builder.AddAttribute(51, "b-ah322xmyff");
                    __builder.AddContent(52, zip.Key);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(53, "\n                            ");
                    __builder.OpenElement(54, "span");
                    __builder.AddAttribute(55, "class", "zip-count");
                    __builder.AddAttribute(56, "b-ah322xmyff");
                    __builder.AddContent(57, "(");
                    __builder.AddContent(58, zip.Value);
                    __builder.AddContent(59, " ");
                    __builder.AddContent(60, Localizer["Students"]);
                    __builder.AddContent(61, ")");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(62, "\n\n            \n            ");
                __builder.OpenElement(63, "div");
                __builder.AddAttribute(64, "class", "map-wrapper");
                __builder.AddAttribute(65, "b-ah322xmyff");
                // InitializeMapAsync passes this exact id to initMap, so renaming one requires
                // renaming the other.
                __builder.AddMarkupContent(66, "<div id=\"geo-map\" class=\"geo-map-container\" b-ah322xmyff></div>\n\n                \n                ");
                __builder.OpenElement(67, "div");
                __builder.AddAttribute(68, "class", "map-legend");
                __builder.AddAttribute(69, "b-ah322xmyff");
                __builder.OpenElement(70, "span");
                __builder.AddAttribute(71, "class", "legend-title");
                __builder.AddAttribute(72, "b-ah322xmyff");
                __builder.AddContent(73, Localizer["Legend"]);
                __builder.AddContent(74, ":");
                __builder.CloseElement();
                __builder.AddMarkupContent(75, "\n                    ");
                // The legend bands and colours repeat GetMarkerColor's thresholds, so changing one
                // without the other makes the legend wrong.
                __builder.AddMarkupContent(76, "<span class=\"legend-item\" b-ah322xmyff><span class=\"legend-dot\" style=\"background-color: #27ae60;\" b-ah322xmyff></span> &lt; 3%</span>\n                    ");
                __builder.AddMarkupContent(77, "<span class=\"legend-item\" b-ah322xmyff><span class=\"legend-dot\" style=\"background-color: #d4a017;\" b-ah322xmyff></span> 3–5%</span>\n                    ");
                __builder.AddMarkupContent(78, "<span class=\"legend-item\" b-ah322xmyff><span class=\"legend-dot\" style=\"background-color: #e67e22;\" b-ah322xmyff></span> 5–10%</span>\n                    ");
                __builder.AddMarkupContent(79, "<span class=\"legend-item\" b-ah322xmyff><span class=\"legend-dot\" style=\"background-color: #e74c3c;\" b-ah322xmyff></span> 10–15%</span>\n                    ");
                __builder.AddMarkupContent(80, "<span class=\"legend-item\" b-ah322xmyff><span class=\"legend-dot\" style=\"background-color: #8e44ad;\" b-ah322xmyff></span> &gt; 15%</span>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            } else {
                __builder.OpenElement(81, "div");
                __builder.AddAttribute(82, "class", "no-data");
                __builder.AddAttribute(83, "b-ah322xmyff");
                __builder.AddContent(84, Localizer["NoGeographicData"]);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            if (string.IsNullOrWhiteSpace(Title))
            {
                // This writes the parameter property itself, so an empty or whitespace Title from
                // the parent is replaced by the translated default on every parameter set.
                Title = Localizer["GeographicDistribution"];
            }

            // Rebuild zip codes whenever Data changes
            if (Data != null && Data != _previousData)
            {
                // The comparison is by reference, so a parent changing the same list in place
                // triggers no rebuild, while a new list rebuilds the counts and re-selects every
                // code.
                _previousData = Data;
                BuildZipCodeList();
                _needsMarkerUpdate = true;
            }
        }

        /// <summary>
        /// The last Data reference seen by OnParametersSet, used only for that reference
        /// comparison.
        /// </summary>
        private List<UserLocation>? _previousData = null;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (Data == null || !Data.Any())
            {
                // Disposing only when a map exists avoids a JavaScript call on every empty render.
                if (_mapInitialized)
                {
                    // Map container was removed from the DOM; re-create the map when data returns
                    _mapInitialized = false;
                    try
                    {
                        await JSRuntime.InvokeVoidAsync("leafletInterop.dispose");
                    }
                    catch (Microsoft.JSInterop.JSDisconnectedException)
                    {
                        // Circuit already disconnected
                    }
                    catch (Microsoft.JSInterop.JSException)
                    {
                        // JS interop unavailable during prerendering
                    }
                }
                // With no data there is no map element, so nothing else can run.
                return;
            }

            // InitializeMapAsync is started without awaiting, so this method returns while the map
            // is being created; _mapInitialized flips only after initMap completes.
            if (!_mapInitialized)
            {
                // First render - initialize map and add markers
                _ = InitializeMapAsync();
            }
            else if (_needsMarkerUpdate)
            {
                // Update markers after data change
                await UpdateMarkersAsync();
                // The flag is cleared even if the redraw swallowed an interop exception.
                _needsMarkerUpdate = false;
            }
        }

        /// <summary>
        /// The centre is the plain mean of the located points: (55, 12) and (57, 9) give (56,
        /// 10.5). With no located points, the defaults stay.
        /// </summary>
        private async Task InitializeMapAsync()
        {
            // Calculate center from valid locations
            double centerLat = 56.0; // Default: Denmark center
            double centerLng = 10.0;

            // A pair of zero coordinates counts as "no location", while a point with only one
            // non-zero axis still counts.
            var validLocations = Data!.Where(l => l.latitude != 0 || l.longtitude != 0).ToList();
            if (validLocations.Any())
            {
                centerLat = validLocations.Average(l => l.latitude);
                centerLng = validLocations.Average(l => l.longtitude);
            }

            // Initialize without markers - we'll add them separately
            int initialZoom = 7; // Default zoom to show more
            
            try
            {
                // Arguments are the element id, the centre latitude and longitude, and the zoom
                // level.
                await JSRuntime.InvokeVoidAsync("leafletInterop.initMap", "geo-map", centerLat, centerLng, initialZoom);
                _mapInitialized = true;
                // Markers are drawn on the next line, so any pending refresh is already satisfied.
                _needsMarkerUpdate = false;

                // Add markers
                await UpdateMarkersAsync();
            }
            catch (Microsoft.JSInterop.JSDisconnectedException)
            {
                // Circuit was disconnected, ignore silently
            }
            catch (Microsoft.JSInterop.JSException)
            {
                // JS interop will be unavailable during prerendering
            }
        }

        private void BuildZipCodeList()
        {
            // Blank postal codes are dropped and grouping is case-sensitive; three locations at
            // "8000" and one with "" give {"8000": 3}.
            _zipCodes = Data!
                .Where(l => !string.IsNullOrWhiteSpace(l.zip))
                .GroupBy(l => l.zip)
                .OrderBy(g => g.Key)
                .ToDictionary(g => g.Key, g => g.Count());

            // By default, all zip codes are selected
            _selectedZips = new HashSet<string>(_zipCodes.Keys);
        }

        /// <summary>
        /// HashSet Add and Remove are no-ops on repeats. Without a map only the set changes, and
        /// the next marker draw reads it.
        /// </summary>
        private async Task ToggleZipAsync(string zip, bool isChecked)
        {
            if (isChecked)
            {
                _selectedZips.Add(zip);
            }
            else
            {
                _selectedZips.Remove(zip);
            }

            if (_mapInitialized)
            {
                await UpdateMarkersAsync();
            }
        }

        private async Task SelectAllZipsAsync()
        {
            // A fresh set, so earlier references to the old one stop seeing changes.
            _selectedZips = new HashSet<string>(_zipCodes.Keys);
            if (_mapInitialized)
            {
                await UpdateMarkersAsync();
            }
        }

        private async Task DeselectAllZipsAsync()
        {
            // Locations without a postal code stay on the map even after this.
            _selectedZips.Clear();
            if (_mapInitialized)
            {
                await UpdateMarkersAsync();
            }
        }

        /// <summary>
        /// Clears every marker and then re-adds the filtered ones, one interop call each. An
        /// interop exception partway through leaves only the markers added so far.
        /// </summary>
        private async Task UpdateMarkersAsync()
        {
            try
            {
                // Clear existing markers first
                await JSRuntime.InvokeVoidAsync("leafletInterop.clearMarkers");

                // Filter out markers with 0 coordinates and deselected zip codes
                var filteredLocations = Data!.Where(l => 
                    (l.latitude != 0 || l.longtitude != 0) &&
                    (string.IsNullOrWhiteSpace(l.zip) || _selectedZips.Contains(l.zip))
                ).ToList();

                foreach (var location in filteredLocations)
                {
                    var color = GetMarkerColor(location.AbsencePercentage);
                    // Name, city and postal code are HTML-encoded because the popup is an HTML
                    // string. "F1" turns 4.26 into "4.3".
                    var popup = $"{WebUtility.HtmlEncode(location.fullName)}<br/>{WebUtility.HtmlEncode(location.city)} {WebUtility.HtmlEncode(location.zip)}<br/>{Localizer["AbsencePercent"]}: {location.AbsencePercentage:F1}%";

                    await JSRuntime.InvokeVoidAsync("leafletInterop.addMarker",
                        location.latitude,
                        location.longtitude,
                        color,
                        popup,
                        8); // Circle radius
                }

                // Fit map bounds to show all markers
                if (filteredLocations.Any())
                {
                    // The bounds are fitted only when at least one marker was added, so an empty
                    // filter keeps the current view.
                    await JSRuntime.InvokeVoidAsync("leafletInterop.fitBounds");
                }
            }
            catch (Microsoft.JSInterop.JSDisconnectedException)
            {
                // Circuit was disconnected, ignore silently
            }
            catch (Microsoft.JSInterop.JSException)
            {
                // JS interop will be unavailable during prerendering
            }
        }

        /// <summary>
        /// Each band includes its lower bound: 3 gives gold, 4.99 gives gold, 15 gives purple, and
        /// negative values give green.
        /// </summary>
        private static string GetMarkerColor(double percentage)
        {
            if (percentage < 3) return "#27ae60"; // Good (green)
            if (percentage < 5) return "#d4a017"; // OK (gold)
            if (percentage < 10) return "#e67e22"; // Warning (orange)
            if (percentage < 15) return "#e74c3c"; // High (red)
            return "#8e44ad"; // Critical (purple)
        }

        public async ValueTask DisposeAsync()
        {
            // Skipped when the map was never created, avoiding a needless interop call.
            if (_mapInitialized)
            {
                try
                {
                    await JSRuntime.InvokeVoidAsync("leafletInterop.dispose");
                }
                catch (Microsoft.JSInterop.JSDisconnectedException)
                {
                    // Circuit already disconnected
                }
                catch (Microsoft.JSInterop.JSException)
                {
                    // JS interop unavailable during prerendering
                }
            }
        }
    }
}
