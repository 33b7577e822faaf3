/*
 * Renders the navigation sidebar by building its render tree in code. It shows a collapsed icon
 * strip or an expanded panel, chosen by the shared `SidebarOpen` flag on the state manager. Menu
 * entries are rebuilt on every render from the user's access level and the current base-relative
 * path, so highlighting and the student, activity and course sub-menus follow navigation. A
 * location-change subscription triggers those re-renders. The search box loads all searchable
 * items once, filters them 300 ms after typing stops, and shows matches in pages of eight with
 * arrow-key highlighting. Badge counts are fetched at initialization and again on each
 * state-manager change event, and `Dispose` removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Shared;

/// <summary>
/// Derives from `ComponentBase` and overrides `BuildRenderTree` directly. It implements
/// `IDisposable` so the two event subscriptions and the debounce timer can be released when the
/// component leaves the page.
/// </summary>
public class Sidebar : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;
    [Inject] private StateManager State { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private UserAccessManager Uam { get; set; } = null!;

    // Search state
    private string searchQuery = string.Empty;
    /// <summary>
    /// Stays null until the first query of at least two characters. Once a load succeeds it is
    /// reused for every later search. If the load fails it stays null, so the next qualifying query
    /// tries again.
    /// </summary>
    private List<SearchableItem>? _allSearchables;
    /// <summary>
    /// Holds the sorted matches for the last filtered query. Escape, a chosen result and a
    /// too-short query all empty it, which also hides the results panel.
    /// </summary>
    private List<SearchableItem> _filteredResults = new();
    private bool _searchLoading;
    /// <summary>
    /// Zero-based index of the visible results page. It is reset to 0 each time results are
    /// recomputed, so a new query always opens on the first page.
    /// </summary>
    private int _pageNumber;
    /// <summary>
    /// Number of results per page. For example, 17 matches give pages of 8, 8 and 1.
    /// </summary>
    private const int PageSize = 8;

    // Debounce timer for search input
    private Timer? _searchDebounceTimer;

    // Keyboard navigation
    private int _highlightedIndex = -1;

    // Sidebar badges
    private int _monitoredStudentsCount;
    /// <summary>
    /// Count of missing registrations returned by the API. It is shown only once `_badgesLoaded` is
    /// true.
    /// </summary>
    private int _missingRegsCount;
    /// <summary>
    /// Stays false until both badge requests succeed. While it is false, menu items get a null
    /// `BadgeCount` and no badge is drawn.
    /// </summary>
    private bool _badgesLoaded;

    // Navigation event handler reference for cleanup
    private EventHandler<Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs>? _locationChangedHandler;

    /// <summary>
    /// Current URI relative to the navigation base, without a leading slash; for example
    /// "student/42/events". It is recomputed on every access, so it always reflects the latest
    /// navigation.
    /// </summary>
    private string currentPath
    {
        get
        {
            return Navigation.ToBaseRelativePath(Navigation.Uri);
        }
    }

    /// <summary>
    /// Exactly one branch runs per render, because `SidebarOpen` is read twice with no change in
    /// between. The toggle buttons call `State.ToggleSidebar`, and the click callback re-renders
    /// this component afterwards.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!State.SidebarOpen)
        {
            RenderCollapsedSidebar(builder);
        }
        if (State.SidebarOpen)
        {
            RenderExpandedSidebar(builder);
        }
    }

    /// <summary>
    /// The collapsed layout has icon-only controls with tooltips: the expand toggle, a home link
    /// and a search button that opens the expanded panel. After those come the top-level menu items
    /// with their badges. Sub-menus are not rendered in this layout.
    /// </summary>
    private void RenderCollapsedSidebar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "nav-sidebar small");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "collapsed-header");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "class", "sidebar-toggle-btn");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.ToggleSidebar));
        builder.AddAttribute(7, "title", Localizer["ExpandMenu"]);
        builder.AddAttribute(8, "aria-label", Localizer["ExpandMenu"]);
        builder.AddMarkupContent(9, "<i class=\"bi bi-list\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "collapsed-nav");

        builder.OpenElement(13, "a");
        // A valueless `href` makes the link point at the document base, which serves as the home
        // entry.
        builder.AddAttribute(14, "href");
        builder.AddAttribute(15, "class", "collapsed-nav-item");
        builder.AddAttribute(16, "title", Localizer["Home"]);
        builder.AddAttribute(17, "aria-label", Localizer["Home"]);
        builder.AddMarkupContent(18, "<i class=\"bi bi-house\"></i>");
        builder.CloseElement();

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "collapsed-nav-item");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandAndFocusSearch));
        builder.AddAttribute(23, "title", Localizer["SearchStudentsActivitiesCourses"]);
        builder.AddAttribute(24, "aria-label", Localizer["SearchStudentsActivitiesCourses"]);
        builder.AddMarkupContent(25, "<i class=\"bi bi-search\"></i>");
        builder.CloseElement();

        // Every item built by `CreateMenuItem` has `Hidden` false, so this filter keeps each
        // top-level item. Fixed sequence numbers inside the loop are allowed, because the diff
        // pairs repeated frames by their order.
        foreach (var item in GetMenuItems().Where(i => !i.Hidden))
        {
            builder.OpenElement(26, "a");
            builder.AddAttribute(27, "href", item.Path);
            builder.AddAttribute(28, "class", "collapsed-nav-item " + (item.IsSelected ? "active" : ""));
            builder.AddAttribute(29, "title", item.Text);
            builder.OpenElement(30, "i");
            builder.AddAttribute(31, "class", "bi " + item.Icon);
            builder.CloseElement();
            // A badge appears only for a positive count. A null count (not loaded yet) and a zero
            // count both render nothing.
            if (item.BadgeCount.HasValue && item.BadgeCount.Value > 0)
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "collapsed-badge");
                builder.AddContent(34, item.BadgeCount.Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The expanded layout has a heading with a collapse button, a menu list whose first entry is
    /// the search box, and footer icons for home and search. The menu items themselves come from
    /// the fragment built by `RenderMenuItems`.
    /// </summary>
    private void RenderExpandedSidebar(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "nav");
        builder.AddAttribute(36, "class", "nav-sidebar big");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "heading");
        builder.OpenElement(39, "span");
        builder.AddContent(40, Localizer["Navigation"]);
        builder.CloseElement();
        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", "sidebar-collapse-btn");
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, State.ToggleSidebar));
        builder.AddAttribute(45, "title", Localizer["CollapseMenu"]);
        builder.AddAttribute(46, "aria-label", Localizer["CollapseMenu"]);
        builder.AddMarkupContent(47, "<i class=\"bi bi-chevron-bar-right\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "content-wrap");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "content");
        builder.OpenElement(53, "ul");
        builder.AddAttribute(54, "class", "menu");

        builder.OpenElement(55, "li");
        builder.AddAttribute(56, "class", "search-container");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "search-box");
        builder.AddMarkupContent(59, "<i class=\"bi bi-search\"></i>");

        builder.OpenElement(60, "input");
        builder.AddAttribute(61, "type", "text");
        builder.AddAttribute(62, "placeholder", Localizer["SearchStudentsActivitiesCourses"]);
        builder.AddAttribute(63, "class", "search-input");
        builder.AddAttribute(64, "aria-label", Localizer["SearchStudentsActivitiesCourses"]);
        // `keydown` handles the navigation keys and restarts the debounce. It fires before the
        // `input` event, so `searchQuery` may not yet hold the newest character at this point. The
        // timer callback reads it 300 ms later, after the binder has updated it.
        builder.AddAttribute(65, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleSearchKeypress));
        builder.AddAttribute(66, "id", "searchboxinput");
        // Two-way binding: the value is formatted from `searchQuery`, and every `input` event
        // writes the text back. `SetUpdatesAttributeName` tells the renderer that this event
        // changes `value`, so the diff does not overwrite what the user typed.
        builder.AddAttribute(67, "value", BindConverter.FormatValue(searchQuery));
        builder.AddAttribute(68, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => searchQuery = value, searchQuery));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        // The loader appears only during the first lazy load of searchables in
        // `FilterSearchables`. Results are listed when that load is not in progress and at least
        // one match exists.
        if (_searchLoading)
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "search-results");
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "search-result-item");
            builder.OpenComponent<TelerikLoader>(73);
            builder.AddComponentParameter(74, "Size", ThemeConstants.Loader.Size.Small);
            builder.CloseComponent();
            builder.OpenElement(76, "span");
            builder.AddContent(77, Localizer["Searching"]);
            builder.AddContent(78, "...");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_filteredResults.Any())
        {
            RenderSearchResults(builder);
        }

        builder.CloseElement();
        builder.CloseElement();

        // `RenderMenuItems` returns its own fragment, so its sequence numbers form a separate
        // region and may start at 0 without clashing with the numbers used here.
        builder.AddContent(134, RenderMenuItems());

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Footer shortcuts repeat the home link and a search button. On the already expanded
        // panel, that button only sets a flag that is already true.
        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "sidebar-footer-icons");
        builder.OpenElement(138, "a");
        builder.AddAttribute(139, "href");
        builder.AddAttribute(140, "class", "footer-icon");
        builder.AddAttribute(141, "title", Localizer["Home"]);
        builder.AddAttribute(142, "aria-label", Localizer["Home"]);
        builder.AddMarkupContent(143, "<i class=\"bi bi-house\"></i>");
        builder.CloseElement();
        builder.OpenElement(145, "button");
        builder.AddAttribute(146, "class", "footer-icon");
        builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExpandAndFocusSearch));
        builder.AddAttribute(148, "title", Localizer["Search"]);
        builder.AddAttribute(149, "aria-label", Localizer["Search"]);
        builder.AddMarkupContent(150, "<i class=\"bi bi-search\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The page count is a ceiling division. For example, 17 results give ceil(17 / 8.0) = 3 pages.
    /// The pager is drawn only when there is more than one page.
    /// </summary>
    private void RenderSearchResults(RenderTreeBuilder builder)
    {
        var pagedResults = GetPagedResults();
        var totalPages = (int)Math.Ceiling(_filteredResults.Count / (double)PageSize);

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "search-results");

        if (totalPages > 1)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "search-pagination");

            builder.OpenElement(83, "button");
            // The bound is enforced in three places: the CSS class, the `disabled` attribute and
            // the check inside the handler. This keeps `_pageNumber` within 0 to `totalPages - 1`.
            builder.AddAttribute(84, "class", "page-btn " + (_pageNumber <= 0 ? "disabled" : ""));
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // The click callback re-renders the component, so the changed page is shown
                // without an explicit `StateHasChanged`.
                if (_pageNumber > 0)
                    _pageNumber--;
            }));
            builder.AddAttribute(86, "disabled", _pageNumber <= 0);
            builder.AddAttribute(87, "aria-label", Localizer["PreviousPage"]);
            builder.AddMarkupContent(88, "<i class=\"bi bi-chevron-left\"></i>");
            builder.CloseElement();

            builder.OpenElement(90, "span");
            builder.AddContent(91, Localizer["Page"]);
            builder.AddContent(92, " ");
            builder.AddContent(93, _pageNumber + 1);
            builder.AddContent(94, "/");
            builder.AddContent(95, totalPages);
            builder.CloseElement();

            builder.OpenElement(97, "button");
            // The last page index is `totalPages - 1`. With 3 pages, the Next button is disabled
            // when `_pageNumber` is 2.
            builder.AddAttribute(98, "class", "page-btn " + (_pageNumber >= totalPages - 1 ? "disabled" : ""));
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                if (_pageNumber < totalPages - 1)
                    _pageNumber++;
            }));
            builder.AddAttribute(100, "disabled", _pageNumber >= totalPages - 1);
            builder.AddAttribute(101, "aria-label", Localizer["NextPage"]);
            builder.AddMarkupContent(102, "<i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();

            builder.CloseElement();
        }

        for (int i = 0; i < pagedResults.Count; i++)
        {
            var result = pagedResults[i];
            // A `Displayname` equal to the text "null" counts as missing, and `Login` is shown
            // instead. The same test further down decides whether `Login` appears as a secondary
            // line, so `Login` is never shown twice.
            var displayName = result.Displayname != "null" ? result.Displayname : result.Login;

            builder.OpenElement(103, "div");
            // `i` is the index within the current page, matching how `HandleSearchKeypress` moves
            // `_highlightedIndex` over `GetPagedResults`.
            builder.AddAttribute(104, "class", "search-result-item " + (!result.IsActive ? "inactive" : "") + " " + (_highlightedIndex == i ? "highlighted" : ""));
            builder.AddAttribute(105, "role", "button");
            builder.AddAttribute(106, "tabindex", "0");
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToResult(result)));
            // Enter or Space on a focused result opens it, the same as a click.
            builder.AddAttribute(108, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) =>
            {
                if (e.Key == "Enter" || e.Key == " ")
                    NavigateToResult(result);
            }));
            // Default handling is suppressed for every key pressed on a result item, not only
            // Enter and Space.
            builder.AddEventPreventDefaultAttribute(109, "onkeydown", true);
            builder.AddAttribute(110, "aria-label", displayName);

            // Items with an image show it inside a fallback-styled span. If the image fails to
            // load, its `onerror` adds a class to the image. Items without an image get an icon
            // chosen by type.
            if (!string.IsNullOrWhiteSpace(result.Image))
            {
                builder.OpenElement(111, "span");
                builder.AddAttribute(112, "class", "result-avatar avatar-fallback");
                builder.OpenElement(113, "img");
                builder.AddAttribute(114, "src", result.Image);
                builder.AddAttribute(115, "alt");
                builder.AddAttribute(116, "onerror", "this.classList.add('avatar-hidden')");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(117, "i");
                builder.AddAttribute(118, "class", "bi " + GetResultIcon(result.Type));
                builder.CloseElement();
            }

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "result-text");
            builder.OpenElement(121, "span");
            builder.AddAttribute(122, "class", "result-name");
            builder.AddContent(123, displayName);
            builder.CloseElement();
            // The secondary line shows `Login` followed by `Version` and appears only when a real
            // display name was shown above it.
            if (result.Displayname != "null" && !string.IsNullOrWhiteSpace(result.Login))
            {
                builder.OpenElement(124, "span");
                builder.AddAttribute(125, "class", "result-secondary");
                builder.AddContent(126, result.Login);
                builder.AddContent(127, " ");
                builder.AddContent(128, result.Version);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(130, "span");
            // The badge class includes the raw type code, for example "type-s" for students.
            builder.AddAttribute(131, "class", "type-badge type-" + result.Type);
            builder.AddContent(132, GetTypeBadgeLabel(result.Type));
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The location handler is kept in a field so `Dispose` can remove the exact same delegate; a
    /// new lambda would not match. `InvokeAsync` runs the re-render on the component's dispatcher.
    /// </summary>
    protected override void OnInitialized()
    {
        State.OnChange += HandleStateChange;
        _locationChangedHandler = (s, e) => { InvokeAsync(StateHasChanged); };
        Navigation.LocationChanged += _locationChangedHandler;
    }

    /// <summary>
    /// Runs after `OnInitialized`, so the state subscription is already in place when the first
    /// badge load starts.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadBadgeCountsAsync();
    }

    /// <summary>
    /// Declared `async void` to fit the `OnChange` event signature. `LoadBadgeCountsAsync` catches
    /// its own exceptions. The reload and re-render are marshalled through `InvokeAsync`.
    /// </summary>
    private async void HandleStateChange()
    {
        await InvokeAsync(async () =>
        {
            await LoadBadgeCountsAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Fetches only for Admin, InstitutionLeader and Lead, the roles whose menu carries badges. The
    /// two requests run concurrently. On any exception, the previous counts and the loaded flag
    /// stay as they were.
    /// </summary>
    private async Task LoadBadgeCountsAsync()
    {
        var accessLevel = Uam.UserAccessLevel;
        // Only load badge counts for admin, institutionleader and lead roles
        if (accessLevel == AccessLevel.Admin || accessLevel == AccessLevel.InstitutionLeader || accessLevel == AccessLevel.Lead)
        {
            try
            {
                // Uses the date interval stored under the "Global" key, or the state manager's
                // default when none is stored.
                var interval = State.GetSelectedIntervalOrDefault("Global");
                var monitoredTask = Api.GetMonitoredStudentsAsync(interval.FromDate, interval.ToDate);
                var missingTask = Api.GetTeacherMissingRegistrationsAsync(interval.FromDate, interval.ToDate);
                await Task.WhenAll(monitoredTask, missingTask);
                // Both tasks have already completed after `WhenAll`, so these awaits only read
                // their results.
                _monitoredStudentsCount = (await monitoredTask).Count;
                _missingRegsCount = (await missingTask).Count;
                _badgesLoaded = true;
            }
            catch (Exception)
            {
                // Silently ignore badge loading errors - badges are non-critical
            }
        }
    }

    /// <summary>
    /// The returned fragment runs during rendering, so `GetMenuItems` sees the current path and
    /// badge fields at that moment.
    /// </summary>
    private RenderFragment RenderMenuItems()
    {
        return builder =>
        {
            var menuItems = GetMenuItems();

            // One counter is shared by reference through the whole recursive render, so every
            // frame in the menu gets a distinct, increasing sequence number.
            int sequence = 0;
            foreach (var item in menuItems)
            {
                if (item is not null)
                {
                    RenderMenuItem(builder, ref sequence, item);
                }
            }
        };
    }

    /// <summary>
    /// Hidden items produce nothing. An item with sub-items renders its link, followed by a nested
    /// list that recurses into each non-null child. Other items render only the link.
    /// </summary>
    private void RenderMenuItem(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, ref int sequence, MenuItem item, int level = 1)
    {
        if (item.Hidden) return;
        builder.OpenElement(sequence++, "li");
        builder.AddAttribute(sequence++, "class", item.IsSelected ? "sidebaritem active" : "sidebaritem");

        // An empty `SubItems` list counts the same as null. For example, the courses entry under
        // an activity gets an empty list when no course is in the path, so it renders as a plain
        // link.
        if (item.SubItems?.Any() == true)
        {
            builder.OpenElement(sequence++, "a");
            // "#" is used when the item has no path.
            builder.AddAttribute(sequence++, "href", item.Path ?? "#");
            builder.AddAttribute(sequence++, "class", item.IsSelected ? "active" : "");

            builder.OpenElement(sequence++, "i");
            builder.AddAttribute(sequence++, "class", $"sidebaricon bi {item.Icon}");
            builder.CloseElement();

            builder.OpenElement(sequence++, "span");
            builder.AddContent(sequence++, item.Text);
            builder.CloseElement();

            if (item.BadgeCount.HasValue && item.BadgeCount.Value > 0)
            {
                builder.OpenElement(sequence++, "span");
                builder.AddAttribute(sequence++, "class", "sidebar-badge");
                builder.AddAttribute(sequence++, "title", $"{item.Text}: {item.BadgeCount.Value}");
                builder.AddContent(sequence++, item.BadgeCount.Value);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Example numbering for a parent with no badge: `li` 0, class 1, `a` 2–4, icon 5–6,
            // text 7–8, `ul` 9, class 10. Its children then start at 11.
            builder.OpenElement(sequence++, "ul");
            builder.AddAttribute(sequence++, "class", "nav");
            foreach (var subItem in item.SubItems.Where(s => s is not null))
            {
                RenderMenuItem(builder, ref sequence, subItem, level + 1);
            }
            builder.CloseElement();
        }
        else
        {
            // Single-level item (no dropdown, no SubItems)
            builder.OpenElement(sequence++, "a");
            builder.AddAttribute(sequence++, "href", item.Path);
            builder.AddAttribute(sequence++, "class", item.IsSelected ? "active" : "");

            builder.OpenElement(sequence++, "i");
            builder.AddAttribute(sequence++, "class", $"sidebaricon bi {item.Icon}");
            builder.CloseElement();

            builder.OpenElement(sequence++, "span");
            builder.AddContent(sequence++, item.Text);
            builder.CloseElement();

            if (item.BadgeCount.HasValue && item.BadgeCount.Value > 0)
            {
                builder.OpenElement(sequence++, "span");
                builder.AddAttribute(sequence++, "class", "sidebar-badge");
                builder.AddAttribute(sequence++, "title", $"{item.Text}: {item.BadgeCount.Value}");
                builder.AddContent(sequence++, item.BadgeCount.Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void FocusSearch()
    {
    }

    /// <summary>
    /// Only sets the shared flag. The click callback re-renders, and the expanded layout with the
    /// search box replaces the collapsed strip.
    /// </summary>
    private void ExpandAndFocusSearch()
    {
        State.SidebarOpen = true;
    }

    /// <summary>
    /// Builds the menu by access level. Admin gets seven entries, InstitutionLeader and Lead get
    /// nine, Student gets one, and any other level gets an empty list.
    /// </summary>
    private List<MenuItem> GetMenuItems()
    {
        var items = new List<MenuItem>();

        // currentPath is already computed with base href stripped
        if (Uam.UserAccessLevel == AccessLevel.Admin || Uam.UserAccessLevel == AccessLevel.InstitutionLeader
            || Uam.UserAccessLevel == AccessLevel.Lead)
        {
            // Overview is selected on the root or on "/overview". Its path trims to empty, so the
            // prefix test in `CreateMenuItem` never selects it.
            items.Add(CreateMenuItem(Localizer["Overview"], "bi-grid", "/", IsCurrentPath("/") || IsCurrentPath("/overview")));
            items.Add(CreateMenuItem(Localizer["Students"], "bi-person", "/mystudents", IsCurrentPath("/mystudents"), subItems: GetStudentSubItems()));
            items.Add(CreateMenuItem(Localizer["Activities"], "bi-people", "/myactivities", IsCurrentPath("/myactivities"), subItems: GetActivitySubItems()));
            items.Add(CreateMenuItem(Localizer["Courses"], "bi-briefcase", "/mycourses", IsCurrentPath("/mycourses"), subItems: GetCourseSubItems()));
            // Passing false only skips the explicit test. `CreateMenuItem` still selects the item
            // when the current path starts with "mymissingregs". The badge is null until both
            // counts have loaded.
            items.Add(CreateMenuItem(Localizer["MyMissingRegistrations"], "bi-clipboard-check", "/mymissingregs", false, badgeCount: _badgesLoaded ? _missingRegsCount : null));
            items.Add(CreateMenuItem(Localizer["MonitoredStudents"], "bi-eye", "/monitoredstudents", false, badgeCount: _badgesLoaded ? _monitoredStudentsCount : null));
            items.Add(CreateMenuItem(Localizer["AbsenceFollowUp"], "bi-clipboard-data", "/absencefollowup"));
            if (Uam.UserAccessLevel == AccessLevel.InstitutionLeader || Uam.UserAccessLevel == AccessLevel.Lead)
            {
                items.Add(CreateMenuItem(Localizer["GeographicDistribution"], "bi-geo-alt", "/geomap"));
                items.Add(CreateMenuItem(Localizer["AllMissingRegistrations"], "bi-clipboard-check", "/allmissingregs"));
            }
        }
        else if (Uam.UserAccessLevel == AccessLevel.Student)
        {
            items.Add(CreateMenuItem(Localizer["MyAbsence"], "bi-person", "/"));
        }

        return items;
    }

    /// <summary>
    /// The text is unescaped, so an id taken from the URL shows decoded; for example "a%20b"
    /// becomes "a b". The path loses its leading slash so the href stays relative to the base. An
    /// item is selected when flagged, or when the current path starts with its non-empty path. For
    /// example, "student/42/events" selects both "student/42" and "student/42/events".
    /// </summary>
    private MenuItem CreateMenuItem(string text, string icon, string path, bool isSelected = false, List<MenuItem>? subItems = null, int? badgeCount = null)
    {
        text = Uri.UnescapeDataString(text);
        path = path.TrimStart('/');
        return new MenuItem
        {
            Text = text,
            Icon = icon,
            Path = path,
            IsSelected = isSelected || (path != "" && currentPath.StartsWith(path)),
            SubItems = subItems,
            Hidden = false,
            BadgeCount = badgeCount
        };
    }

    /// <summary>
    /// Segment-aware match. The path matches when it equals the target exactly or continues below
    /// it. For example, "/mystudents/x" matches "/mystudents" through the "/mystudents/" prefix,
    /// but "/mystudentsX" does not. An empty target matches only the root.
    /// </summary>
    private bool IsCurrentPath(string path)
    {
        // currentPath is already computed with base href stripped
        var normalized = "/" + currentPath.Trim('/');
        var target = path.Trim('/');
        return normalized == ("/" + target) || (target != "" && normalized.StartsWith("/" + target + "/"));
    }

    /// <summary>
    /// Only under "student/{id}". It returns one selected entry named after the id, holding eight
    /// page links plus Grades when the site settings enable grades. In every other case it returns
    /// null, and Students renders as a plain link.
    /// </summary>
    private List<MenuItem>? GetStudentSubItems()
    {
        if (currentPath.StartsWith("student/"))
        {
            var studentId = ExtractFromPath(currentPath, "student/");
            if (!string.IsNullOrWhiteSpace(studentId))
            {
                var items = new List<MenuItem>
                {
                    CreateMenuItem(Localizer["AbsenceEvents"], "bi-calendar-event", $"/student/{studentId}/events"),
                    CreateMenuItem(Localizer["AbsencePattern"], "bi-grid-3x3", $"/student/{studentId}/heatmap"),
                    CreateMenuItem(Localizer["AbsenceTrend"], "bi-graph-up", $"/student/{studentId}/tendency"),
                    CreateMenuItem(Localizer["AbsenceByType"], "bi-pie-chart", $"/student/{studentId}/piechart"),
                    CreateMenuItem(Localizer["WeeklyAbsence"], "bi-bar-chart", $"/student/{studentId}/weeklyabsence"),
                    CreateMenuItem(Localizer["SMS"], "bi-envelope", $"/student/{studentId}/sms"),
                    CreateMenuItem(Localizer["Notes"], "bi-file-text", $"/student/{studentId}/notes"),
                    CreateMenuItem(Localizer["Reports"], "bi-printer", $"/student/{studentId}/reports")
                };
                if (State.SiteSettings.absSettings.ShowGrades)
                {
                    items.Add(CreateMenuItem(Localizer["Grades"], "bi-mortarboard", $"/student/{studentId}/grades"));
                }
                var subMenuItems = CreateMenuItem(studentId, "bi bi-person-fill", $"/student/{studentId}", true, items);
                return new() { subMenuItems };
            }
        }
        return null;
    }
    /// <summary>
    /// Only under "activity/{id}". It returns one selected entry for the activity, with seven page
    /// links.
    /// </summary>
    private List<MenuItem>? GetActivitySubItems()
    {
        if (currentPath.StartsWith("activity/"))
        {
            var activityId = ExtractFromPath(currentPath, "activity/");
            if (!string.IsNullOrWhiteSpace(activityId))
            {
                List<MenuItem> coursesDropDown = new();
                // For a path such as "activity/A1/course/C7", the last segment is the course id. A
                // single entry labelled "A1 - C7", linking to the current path, is nested under
                // Courses on activity.
                if (currentPath.Contains("activity/", StringComparison.OrdinalIgnoreCase) && currentPath.Contains("/course/", StringComparison.OrdinalIgnoreCase))
                {
                    var courseId = currentPath.Split("/").Last();
                    coursesDropDown.Add(CreateMenuItem($"{activityId} - {courseId}", "bi-boxes", currentPath));
                }
                var subMenuItems = new List<MenuItem>
                {
                    CreateMenuItem(Localizer["AbsenceTrend"], "bi-graph-up", $"/activity/{activityId}/tendency"),
                    CreateMenuItem(Localizer["AbsencePattern"], "bi-grid-3x3", $"/activity/{activityId}/heatmap"),
                    CreateMenuItem(Localizer["WeeklyAbsence"], "bi-bar-chart", $"/activity/{activityId}/weeklyabsence"),
                    CreateMenuItem(Localizer["Students"], "bi-person", $"/activity/{activityId}/students"),
                    CreateMenuItem(Localizer["CoursesOnActivity"], "bi-people", $"/activity/{activityId}/courses", subItems: coursesDropDown),
                    CreateMenuItem(Localizer["AbsenceEvents"], "bi-calendar-event", $"/activity/{activityId}/events"),
                    CreateMenuItem(Localizer["Reports"], "bi-printer", $"/activity/{activityId}/reports")
                };
                var subMenuItem = CreateMenuItem(activityId, "bi bi-people", $"/activity/{activityId}", true, subMenuItems);
                return new() { subMenuItem };
            }
        }
        return null;
    }
    /// <summary>
    /// Only under "course/{id}". It returns one selected entry for the course, with three page
    /// links.
    /// </summary>
    private List<MenuItem>? GetCourseSubItems()
    {
        if (currentPath.StartsWith("course/"))
        {
            var courseId = ExtractFromPath(currentPath, "course/");
            if (!string.IsNullOrWhiteSpace(courseId))
            {
                var subMenuItems = new List<MenuItem>
                {
                    CreateMenuItem(Localizer["AbsenceTrend"], "bi-graph-up", $"/course/{courseId}/tendency"),
                    CreateMenuItem(Localizer["Students"], "bi-person", $"/course/{courseId}/students"),
                    CreateMenuItem(Localizer["ActivitiesOnCourse"], "bi-people", $"/course/{courseId}/activities"),
                };
                var subMenuItem = CreateMenuItem(courseId, "bi bi-briefcase", $"/course/{courseId}", true, subMenuItems);
                return new() { subMenuItem };
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the segment right after the prefix. For example, "student/123/events" with prefix
    /// "student/" leaves "123/events", the slash is at index 3, and the result is "123". Without a
    /// later slash the whole remainder is returned. A path without the prefix gives an empty
    /// string, which callers treat as no id.
    /// </summary>
    private string ExtractFromPath(string path, string prefix)
    {
        if (path.StartsWith(prefix))
        {
            var itemId = path.Substring(prefix.Length);
            var index = itemId.IndexOf('/');
            if (index > 0)
            {
                return itemId.Substring(0, index);
            }
            return itemId;
        }
        return string.Empty;
    }

    /// <summary>
    /// Escape, the arrow keys and Enter with a highlight act at once and return without touching
    /// the debounce. Any other key, including Enter with nothing highlighted, restarts the timer.
    /// </summary>
    private async Task HandleSearchKeypress(KeyboardEventArgs e)
    {
        // Handle Escape - immediate
        if (e.Key == "Escape")
        {
            _filteredResults.Clear();
            searchQuery = string.Empty;
            _highlightedIndex = -1;
            _pageNumber = 0;
            return;
        }

        // Handle arrow keys for keyboard nav - immediate
        if (e.Key == "ArrowDown")
        {
            var pagedCount = GetPagedResults().Count;
            if (pagedCount > 0)
                _highlightedIndex = (_highlightedIndex + 1) % pagedCount;
            return;
        }
        if (e.Key == "ArrowUp")
        {
            var pagedCount = GetPagedResults().Count;
            if (pagedCount > 0)
                _highlightedIndex = _highlightedIndex <= 0 ? pagedCount - 1 : _highlightedIndex - 1;
            return;
        }

        if (e.Key == "Enter" && _highlightedIndex >= 0)
        {
            var pagedResults = GetPagedResults();
            // The index is checked against the current page, which may hold fewer items than the
            // one where the highlight was set.
            if (_highlightedIndex < pagedResults.Count)
            {
                NavigateToResult(pagedResults[_highlightedIndex]);
            }
            return;
        }
        // Disposing the previous timer means only the last keystroke within 300 ms leads to
        // filtering. `Timeout.Infinite` as the period makes the timer fire once. Its callback runs
        // off the render thread, so the work goes through `InvokeAsync`.
        _searchDebounceTimer?.Dispose();
        _searchDebounceTimer = new Timer(async _ =>
        {
            await InvokeAsync(async () =>
            {
                await FilterSearchables();
                StateHasChanged();
            });
        }, null, 300, Timeout.Infinite);
    }

    /// <summary>
    /// Needs at least two raw characters that are not all whitespace. For example, " a" passes and
    /// is searched as "a", while "a" alone clears the results.
    /// </summary>
    private async Task FilterSearchables()
    {
        if (string.IsNullOrWhiteSpace(searchQuery) || searchQuery.Length < 2)
        {
            _filteredResults.Clear();
            return;
        }

        // Lazy-load searchables on first real query
        if (_allSearchables is null)
        {
            _searchLoading = true;
            StateHasChanged();
            // If the load fails, the user is notified and the method returns before filtering. The
            // `finally` block still clears the loading flag and re-renders, and `_allSearchables`
            // stays null for a retry.
            try
            {
                _allSearchables = await Api.GetAllSearchablesAsync();
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
                return;
            }
            finally
            {
                _searchLoading = false;
                StateHasChanged();
            }
        }

        var query = searchQuery.Trim().ToLowerInvariant();
        // The lowercased query is matched with SSN included only when the user's settings allow
        // it; a missing `Uam` or settings object counts as not allowed. Matches are ordered
        // students, courses, activities, then others, and by display name within each type.
        _filteredResults = _allSearchables
            .Where(s => MatchesSearch(s, query, Uam?.UserVariablesObject?.ShowCPR ?? false))
            .OrderBy(s => GetTypeSortOrder(s.Type))
            .ThenBy(s => s.Displayname)
            .ToList();
        _pageNumber = 0;
        _highlightedIndex = -1;
    }

    /// <summary>
    /// A leading `*` or `%` switches from prefix matching to substring matching. With several
    /// space-separated terms, every term must match some field. For example, "jen han" matches
    /// "Jensen Hans" because words start with "jen" and "han". A single term must prefix a whole
    /// field, so "han" alone does not match, but "*han" does. A query of only "*" yields no terms
    /// and matches nothing.
    /// </summary>
    private static bool MatchesSearch(SearchableItem item, string query, bool showCPR)
    {
        var exactMatch = query.StartsWith('*') || query.StartsWith('%');
        var searchText = exactMatch ? query[1..] : query;
        var searchTerms = searchText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (searchTerms.Length == 0) return false;

        // `Type` is searchable too, so the single-letter type codes can match as well.
        var fields = showCPR
            ? new[] { item.Login, item.Displayname, item.Description, item.ShortDescription, item.SSN ?? "", item.StudentNumber, item.Type }
            : new[] { item.Login, item.Displayname, item.Description, item.ShortDescription, item.StudentNumber, item.Type };

        if (exactMatch)
        {
            return searchTerms.Length > 1
                ? searchTerms.All(term => fields.Any(f => f != null && f.Contains(term, StringComparison.OrdinalIgnoreCase)))
                : fields.Any(f => f != null && f.Contains(searchText, StringComparison.OrdinalIgnoreCase));
        }

        return searchTerms.Length > 1
            ? searchTerms.All(term => fields.Any(f =>
                !string.IsNullOrWhiteSpace(f) && f.ToLowerInvariant().Split(' ').Any(w => w.StartsWith(term))))
            : fields.Any(f => f != null && f.StartsWith(searchText, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Page `n` skips `n * 8` items and takes up to 8. For example, page index 1 holds results 8 to
    /// 15.
    /// </summary>
    private List<SearchableItem> GetPagedResults()
    {
        return _filteredResults
            .Skip(_pageNumber * PageSize)
            .Take(PageSize)
            .ToList();
    }

    /// <summary>
    /// The search state is cleared first so the results panel closes. The route is built from the
    /// type and `Login`. An unknown type produces an empty path, which is relative to the
    /// navigation base.
    /// </summary>
    private void NavigateToResult(SearchableItem result)
    {
        _filteredResults.Clear();
        searchQuery = string.Empty;
        _highlightedIndex = -1;
        _pageNumber = 0;

        string path = result.Type switch
        {
            "s" => $"student/{result.Login}",
            "a" => $"activity/{result.Login}",
            "c" => $"course/{result.Login}",
            _ => "",
        };
        Navigation.SafeNavigateTo(path);
    }

    /// <summary>
    /// This order groups sorted results as students, then courses, then activities, with unknown
    /// types last.
    /// </summary>
    private static int GetTypeSortOrder(string type)
    {
        return type switch
        {
            "s" => 0,
            "c" => 1,
            "a" => 2,
            _ => 3
        };
    }

    /// <summary>
    /// Icon used when a result has no image. Unknown types get the search icon.
    /// </summary>
    private static string GetResultIcon(string type)
    {
        return type switch
        {
            "s" => "bi-person",
            "a" => "bi-people",
            "c" => "bi-briefcase",
            _ => "bi-search"
        };
    }

    /// <summary>
    /// Short type letter shown in each result's badge. Unknown types get an empty label.
    /// </summary>
    private static string GetTypeBadgeLabel(string type)
    {
        return type switch
        {
            "s" => "S",
            "a" => "A",
            "c" => "C",
            _ => ""
        };
    }

    /// <summary>
    /// Removes the same handler instances that were added in `OnInitialized`. Disposing the timer
    /// stops a pending debounce from firing.
    /// </summary>
    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
        if (_locationChangedHandler is not null)
            Navigation.LocationChanged -= _locationChangedHandler;
        _searchDebounceTimer?.Dispose();
    }

    /// <summary>
    /// View model for one menu entry. `Path` is relative to the base. A null or empty `SubItems`
    /// renders the entry as a plain link, and a null `BadgeCount` shows no badge.
    /// </summary>
    public class MenuItem
    {
        public string Text { get; set; } = "";
        public string Icon { get; set; } = "";
        public string Path { get; set; }
        public bool IsSelected { get; set; }
        public bool Hidden { get; set; }
        public List<MenuItem>? SubItems { get; set; }
        public int? BadgeCount { get; set; }
    }
}
