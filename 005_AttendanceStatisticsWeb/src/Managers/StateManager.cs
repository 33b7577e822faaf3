/*
 * Holds the view state shared by components: the active-only filter, sidebar state, absence
 * display unit, lesson length, selected report intervals per context key, loading flags and cache
 * timestamps. Setters that change a value raise OnChange so subscribers can refresh.
 * SavePreferencesAsync copies this state into a UserPreferences object and writes it to local
 * storage. LoadPreferencesAsync reads it back, but keeps per-context interval types only as
 * strings until GetSelectedInterval matches them against ReportIntervals, so that list must be
 * filled before those lookups.
 */
using AttendanceStatistics.Web.Models;
using Blazored.LocalStorage;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Managers
{
    public class StateManager
    {
        private readonly ILocalStorageService _localStorage;
        /// <summary>
        /// Null until a load or the first save; the grid and custom preference getters treat null
        /// as the cue to load first.
        /// </summary>
        private UserPreferences _preferences;

        private bool _onlyActive = true;    
        /// <summary>
        /// Per-context selection keyed by a context name such as "global"; filled by
        /// SetSelectedInterval or lazily from _pendingIntervalTypes.
        /// </summary>
        private readonly Dictionary<string, ReportInterval> _selectedIntervals = [];
        /// <summary>
        /// Interval type names per context taken from the last load and resolved against
        /// ReportIntervals on demand.
        /// </summary>
        private Dictionary<string, string>? _pendingIntervalTypes;

        private bool _sidebarOpen = true;
        
        // Lesson length for converting minutes to lessons
        private int _lessonLengthMinutes = 45;

        public enum AbsenceDisplayMode
        {
            Minutes,
            Lessons,
            Hours
        }

        private AbsenceDisplayMode _absenceDisplayMode = AbsenceDisplayMode.Minutes;

        /// <summary>
        /// Loading flags per key; a missing key reads as false.
        /// </summary>
        private readonly Dictionary<string, bool> _loadingStates = [];
        /// <summary>
        /// Time each key was last refreshed, compared against a caller's maximum age in
        /// IsCacheValid.
        /// </summary>
        private readonly Dictionary<string, DateTime> _cacheTimestamps = [];

        public StateManager(ILocalStorageService _localStorage)
        {
            this._localStorage = _localStorage;
        }

        /// <summary>
        /// The property setters raise this only when the value actually changes, so assigning the
        /// current value is silent.
        /// </summary>
        public event Action OnChange;
        /// <summary>
        /// Plain property: assigning it does not raise OnChange.
        /// </summary>
        public Models.UserInfoResponse SiteSettings { get; set; }


        public bool OnlyActive
        {
            get => _onlyActive;
            set
            {
                if (_onlyActive != value)
                {
                    _onlyActive = value;
                    NotifyStateChanged();
                }
            }
        }

        /// <summary>
        /// GetSelectedIntervalOrDefault falls back to its first entry, and pending per-context
        /// types resolve only against its contents.
        /// </summary>
        public List<ReportInterval> ReportIntervals { get; set; } = [];

        // Properties to store the loaded preferences
        public ReportIntervalEnum? PreferredIntervalType { get; private set; }
        /// <summary>
        /// Set only by LoadPreferencesAsync, and only when the stored type parses as Custom;
        /// otherwise both dates keep their earlier value.
        /// </summary>
        public DateTime? PreferredCustomStartDate { get; private set; }
        public DateTime? PreferredCustomEndDate { get; private set; }

        public ReportInterval GetSelectedInterval(string context)
        {
            // Check local selected intervals first
            if (!_selectedIntervals.ContainsKey(context))
            {
                // If we have pending preferences and no locally selected interval stored, use preference
                if (_pendingIntervalTypes?.ContainsKey(context) == true)
                {
                    string savedType = _pendingIntervalTypes[context];
                    // Matching is by enum name: a stored "Custom" matches the first interval whose
                    // Type is Custom. If nothing matches, nothing is cached and null is returned
                    // below.
                    var savedInterval = ReportIntervals?.FirstOrDefault(i => i.Type.ToString() == savedType);
                    if (savedInterval != null)
                    {
                        // Cache it in the dictionary so we don't do this lookup every time we switch back and forth
                        _selectedIntervals[context] = savedInterval;
                    }
                }
            }
            // Null when the context has neither a selection nor a resolvable pending type; caching
            // a resolved preference above raises no OnChange.
            return _selectedIntervals.GetValueOrDefault(context);
        }

        // Returns the interval for the context, falling back to the global one, the list defaults or the last 30 days.
        public ReportInterval GetSelectedIntervalOrDefault(string context = "global")
        {
            // 1. Try specific context (e.g. "student-12345")
            var interval = _selectedIntervals.GetValueOrDefault(context);
            // The lookup reads _selectedIntervals directly and skips _pendingIntervalTypes, so a
            // context restored from preferences only shows up here once GetSelectedInterval has
            // resolved it.
            if (interval != null) return interval;

            // 2. Try "global" context (if user changed top-level filter)
            interval = _selectedIntervals.GetValueOrDefault("global");
            if (interval != null)
            {
                // If the interval has no dates yet, fill in the last 30 days
                if (interval.FromDate == DateTime.MinValue)
                {
                    // Changes the stored global interval itself, so later reads see the filled
                    // range: 30 days before now up to now, both keeping the current time of day.
                    interval.FromDate = DateTime.Now.AddDays(-30);
                    interval.ToDate = DateTime.Now;
                }
                return interval;
            }

            // 3. Fallback to list defaults
            if (ReportIntervals.Count > 0)
            {
                // The first entry of the loaded list, so the list order decides this fallback.
                return ReportIntervals[0];
            }

            // 4. Fallback to the last 30 days
            return new ReportInterval
            {
                Type = ReportIntervalEnum.CurrentMonth,
                FromDate = DateTime.Now.AddDays(-30),
                ToDate = DateTime.Now
            };
        }

        public void SetSelectedInterval(string context, ReportInterval interval)
        {
            // Overwrites any earlier selection for the context; unlike the property setters, it
            // raises OnChange even when the same interval is set again.
            _selectedIntervals[context] = interval;
            NotifyStateChanged();
        }

        public bool SidebarOpen
        {
            get => _sidebarOpen;
            set
            {
                if (_sidebarOpen != value)
                {
                    _sidebarOpen = value;
                    NotifyStateChanged();
                }
            }
        }

        public void ToggleSidebar()
        {
            // Goes through the property setter so OnChange fires, then writes all preferences,
            // including the new sidebar state.
            SidebarOpen = !SidebarOpen;
            // Save the sidebar state preference
            SavePreferencesAsync();
        }

        public int LessonLengthMinutes
        {
            get => _lessonLengthMinutes;
            set
            {
                // Zero or negative values are ignored through this setter, so assigning 0 leaves
                // 45 in place.
                if (_lessonLengthMinutes != value && value > 0)
                {
                    _lessonLengthMinutes = value;
                    NotifyStateChanged();
                }
            }
        }

        public AbsenceDisplayMode CurrentAbsenceDisplayMode
        {
            get => _absenceDisplayMode;
            set
            {
                if (_absenceDisplayMode != value)
                {
                    _absenceDisplayMode = value;
                    NotifyStateChanged();
                }
            }
        }

        // Loading state methods
        public bool IsLoading(string key) => _loadingStates.GetValueOrDefault(key, false);

        public void SetLoading(string key, bool isLoading)
        {
            // Skips both the store and the event when the key already holds the same flag; an
            // unknown key set to false is still stored and notified.
            if (_loadingStates.TryGetValue(key, out var current) && current == isLoading) return;

            _loadingStates[key] = isLoading;
            NotifyStateChanged();
        }

        // Cache management
        public bool IsCacheValid(string key, TimeSpan maxAge)
        {
            // A key that was never updated, or was invalidated, counts as stale. A key updated 4
            // minutes ago is valid with maxAge 5 minutes, while one updated exactly 5 minutes ago
            // is not, because the comparison is strict.
            return _cacheTimestamps.TryGetValue(key, out var timestamp) &&
                   DateTime.Now - timestamp < maxAge;
        }

        public void UpdateCacheTimestamp(string key)
        {
            _cacheTimestamps[key] = DateTime.Now;
        }

        public void InvalidateCache(string key)
        {
            // Removing a key that is not present does nothing.
            _cacheTimestamps.Remove(key);
        }



        public void NotifyStateChanged() => OnChange?.Invoke();

        // Preferences methods
        public async Task SavePreferencesAsync()
        {
            // Created on demand so saving works even if LoadPreferencesAsync never ran.
            _preferences ??= new UserPreferences();

            // Save current state to preferences object
            _preferences.OnlyActive = OnlyActive;
            _preferences.SidebarOpen = SidebarOpen;
            _preferences.AbsenceDisplayMode = CurrentAbsenceDisplayMode.ToString();
            _preferences.LessonLengthMinutes = LessonLengthMinutes;

            // Save the current global interval preference
            var globalInterval = GetSelectedInterval("global");
            // With no global interval, the earlier PreferredIntervalType and custom dates in
            // _preferences are kept as they were.
            if (globalInterval != null)
            {
                _preferences.PreferredIntervalType = globalInterval.Type.ToString();

                // If it's a custom interval, save the dates
                if (globalInterval.Type == ReportIntervalEnum.Custom)
                {
                    // Only Custom intervals keep their dates; the other types clear them so a
                    // stale custom range is not saved alongside them.
                    _preferences.CustomIntervalStartDate = globalInterval.FromDate;
                    _preferences.CustomIntervalEndDate = globalInterval.ToDate;
                }
                else
                {
                    // Clear custom dates for predefined intervals
                    _preferences.CustomIntervalStartDate = null;
                    _preferences.CustomIntervalEndDate = null;
                }
            }

            // Save selectedIntervalTypes
            var intervalTypes = new Dictionary<string, string>();
            // Null selections are dropped and only type names are saved, so the global custom
            // range above is the only set of dates persisted.
            foreach (var kvp in _selectedIntervals)
            {
                if (kvp.Value != null)
                {
                    intervalTypes[kvp.Key] = kvp.Value.Type.ToString();
                }
            }
            _preferences.SelectedIntervalTypes = intervalTypes;

            // The whole preference object, including grid and custom entries, is written under
            // this one key.
            await _localStorage.SetItemAsync("eldanor-attendance-preferences", _preferences);
        }

        public async Task LoadPreferencesAsync()
        {
            try
            {
                // Any exception during the read or the apply steps below falls to the catch and
                // leaves a fresh defaults object in _preferences.
                _preferences = await _localStorage.GetItemAsync<UserPreferences>("eldanor-attendance-preferences");
                if (_preferences == null)
                {
                    _preferences = new UserPreferences();
                    return;
                }

                // Apply loaded preferences
                OnlyActive = _preferences.OnlyActive;
                SidebarOpen = _preferences.SidebarOpen;

                // An unrecognised mode name leaves the current mode unchanged.
                if (System.Enum.TryParse<AbsenceDisplayMode>(_preferences.AbsenceDisplayMode, out var displayMode))
                {
                    _absenceDisplayMode = displayMode;
                }
                _lessonLengthMinutes = _preferences.LessonLengthMinutes;

                // Load interval preferences - store them for later use when ReportIntervals are loaded
                if (!string.IsNullOrWhiteSpace(_preferences.PreferredIntervalType))
                {
                    // PreferredIntervalType stays unset when the stored name does not parse.
                    if (System.Enum.TryParse<ReportIntervalEnum>(_preferences.PreferredIntervalType, out var intervalType))
                    {
                        PreferredIntervalType = intervalType;

                        // Only load custom dates when the type is Custom
                        if (intervalType == ReportIntervalEnum.Custom)
                        {
                            PreferredCustomStartDate = _preferences.CustomIntervalStartDate;
                            PreferredCustomEndDate = _preferences.CustomIntervalEndDate;
                        }
                    }
                }

                // Store per-context interval preferences for later use when ReportIntervals are loaded
                _pendingIntervalTypes = _preferences.SelectedIntervalTypes;
            }
            catch
            {
                // Values already applied before the failure, such as OnlyActive, stay in place;
                // only the preference object is reset.
                _preferences = new UserPreferences();
            }
        }


        public async Task<GridPreference> GetGridPreferenceAsync(string gridKey)
        {
            // A null _preferences means nothing has been loaded or saved yet, so it loads first;
            // after a failed load the defaults object is used.
            if (_preferences == null)
                await LoadPreferencesAsync();

            // Null when the grid key has no saved preference.
            return _preferences?.GridPreferences?.GetValueOrDefault(gridKey);
        }

        public async Task SaveGridPreferenceAsync(string gridKey, GridPreference preference)
        {
            _preferences ??= new UserPreferences();
            // Recreated when null so the key can always be stored.
            _preferences.GridPreferences ??= new Dictionary<string, GridPreference>();

            // Replaces any earlier preference for this grid, then saves every preference, not just
            // this entry.
            _preferences.GridPreferences[gridKey] = preference;
            await SavePreferencesAsync();
        }

        public async Task<T> GetCustomPreferenceAsync<T>(string key)
        {
            object value = null;
            if (_preferences == null)
            {
                await LoadPreferencesAsync();
            }

            if (_preferences?.CustomPreferences?.TryGetValue(key, out value) == true)
            {
              // A direct cast: the stored object must already be a T, otherwise an
              // InvalidCastException is thrown.
              return (T)value;
            }

            // A missing key gives default(T), such as 0 for int or null for a reference type.
            return default(T);
        }

        public async Task SaveCustomPreferenceAsync<T>(string key, T value)
        {
            _preferences ??= new UserPreferences();
            _preferences.CustomPreferences ??= [];

            // Stored boxed as object and saved along with all other preferences.
            _preferences.CustomPreferences[key] = value;
            await SavePreferencesAsync();
        }

        public async Task ClearAllPreferencesAsync()
        {
            // Removes the stored entry first, then resets in memory; only OnlyActive and
            // SidebarOpen are reset here, while the selected intervals, display mode and lesson
            // length keep their current values.
            await _localStorage.RemoveItemAsync("eldanor-attendance-preferences");
            _preferences = new UserPreferences();
            OnlyActive = true;
            SidebarOpen = true;
            // Raised once more even when the two setters above have already notified.
            NotifyStateChanged();
        }
    }
}
