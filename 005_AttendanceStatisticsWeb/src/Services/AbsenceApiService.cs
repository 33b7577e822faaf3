using AttendanceStatistics.Web.Models;
using System.Text.Json;
using System.Net.Http.Json;
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using ELDANOR.Data.Models.Absence.Tendency;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;
using FollowupData = AttendanceStatistics.Web.Models.FollowupData;
using ELDANOR.Data.Models.Absence.Students;
using ELDANOR.Data.Models.Common;

namespace AttendanceStatistics.Web.Services
{
    /// <summary>
    /// All cached data and the request throttle live on the instance, so two instances share
    /// neither. The class is disposable only because of its semaphore.
    /// </summary>
    public class AbsenceApiService : IDisposable
    {
        /// <summary>
        /// Shared client used for relative URLs. Its BaseAddress also decides which absolute hosts
        /// get auth headers copied, and its default Authorization and token headers are the ones
        /// forwarded.
        /// </summary>
        private readonly HttpClient http;
        private readonly Managers.NotificationManager notifications;
        /// <summary>
        /// Consulted on 401s and connection failures, and asked whether the session has expired so
        /// error notifications can be suppressed.
        /// </summary>
        private readonly Managers.SessionManager sessionManager;
        private readonly IConfiguration config;
        /// <summary>
        /// Read once in the constructor from the api_base_url setting. It is an empty string when
        /// the key is missing, which makes every endpoint a relative path such as
        /// absenceservice/student/ resolved against http.BaseAddress. If the setting is absolute,
        /// every request takes the absolute-URL branch in the helpers.
        /// </summary>
        public readonly string API_base_url;
        /// <summary>
        /// Recomputed on each access. Every area prefix, and so every cache key GetAsync builds,
        /// starts with this value, which is what lets InvalidateCache match a whole endpoint by
        /// substring.
        /// </summary>
        private string Endpoint { get { return API_base_url + "absenceservice/"; } }
        /// <summary>
        /// Each area prefix ends in a slash, so callers append only the action name. For example,
        /// with an empty base URL, HOST_URL_STUDENT + GetStudentInfo gives
        /// absenceservice/student/GetStudentInfo.
        /// </summary>
        private string HOST_URL_ACTIVITYCOURSE { get { return Endpoint + "activitycourse/"; } }
        private string HOST_URL_ACTIVITY { get { return Endpoint + "activity/"; } }
        private string HOST_URL_COURSE { get { return Endpoint + "course/"; } }
        private string HOST_URL_STUDENT { get { return Endpoint + "student/"; } }
        private string HOST_URL_SCHOOL { get { return Endpoint + "school/"; } }
        private string HOST_URL_COMMON { get { return Endpoint + "common/"; } }
        private string HOST_URL_TEACHER { get { return Endpoint + "teacher/"; } }

        // Cache for frequently accessed data
        private readonly ConcurrentDictionary<string, object> _cache = new();
        /// <summary>
        /// Holds the write time of each entry in _cache under the same key. _cache stores boxed
        /// values of mixed types and readers cast them back, so a key must always be written and
        /// read as one type. An entry without a timestamp here counts as absent even if _cache
        /// still holds it.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _cacheTimestamps = new();
        /// <summary>
        /// Enforced after each SetCacheEntry: once the count passes 500, the entries with the
        /// oldest timestamps are dropped.
        /// </summary>
        private const int MaxCacheEntries = 500;


        // Request throttling
        private readonly SemaphoreSlim _requestSemaphore = new(10, 10);

        /// <summary>
        /// Stores the injected collaborators and resolves the base URL once. A later change to the
        /// setting does not reach an existing instance.
        /// </summary>
        public AbsenceApiService(HttpClient http, Managers.NotificationManager notifications, Managers.SessionManager sessionManager, IConfiguration Config)
        {
            this.http = http;
            this.notifications = notifications;
            this.sessionManager = sessionManager;
            config = Config;
            // The fallback keeps every prefix non-null. An empty value means every URL is
            // relative.
            API_base_url = config["api_base_url"] ?? "";
        }

        /// <summary>
        /// Releases the GET throttle and leaves the injected HttpClient alone. After this, GetAsync
        /// calls on a cache miss throw when they wait on the disposed semaphore.
        /// </summary>
        public void Dispose()
        {
            _requestSemaphore?.Dispose();
            GC.SuppressFinalize(this);
        }

        // Error reporting
        public async Task ReportErrorAsync(string clientError, string stacktrace)
        {
            // The property names go out exactly as written, clientError and stacktrace, because
            // PostAsync passes plain serializer options.
            var payload = new
            {
                clientError = clientError,
                stacktrace = stacktrace
            };

            // Goes through PostAsync, so a failed report shows a notification and rethrows to the
            // caller instead of being swallowed.
            await PostAsync<object>(HOST_URL_COMMON + "ReportError", payload);
        }

        // Helper method for GET requests with caching
        private async Task<T?> GetAsync<T>(string endpoint, Dictionary<string, string>? parameters = null, bool useCache = true, TimeSpan? cacheExpiration = null)
        {
            // The key is built from unescaped values and is not the request URL. For example,
            // student=a b appears in the key where the URL has student=a%20b. Both use the
            // dictionary's enumeration order.
            var cacheKey = BuildCacheKey(endpoint, parameters);

            // Check cache first
            var expiration = cacheExpiration ?? TimeSpan.FromMinutes(5);
            // The cache is read before the semaphore is taken, so hits never wait behind in-flight
            // requests. The caller's expiration (five minutes by default) is compared to the
            // entry's age, so the same key can be fresh for one caller and stale for another.
            if (useCache && IsCacheValid(cacheKey, expiration))
            {
                // Casts or unboxes the stored object. For int or bool this works because the value
                // was stored from the same T.
                return (T?)_cache[cacheKey];
            }

            // Values are percent-escaped here, unlike in the cache key.
            var url = BuildUrl(endpoint, parameters);

            // At most ten GETs run at once on this instance; an eleventh waits here until a
            // finally block releases a slot. POSTs do not pass through this semaphore.
            await _requestSemaphore.WaitAsync();
            try
            {
                HttpResponseMessage response;

                // Handle absolute URLs (e.g., profile picture URLs) by using a separate client
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // A fresh client with no BaseAddress or default headers. GetAsync buffers the
                    // whole body by default, so reading response.Content after this client is
                    // disposed at the end of the block still works.
                    using var tempClient = new HttpClient();

                    // Only forward auth headers for requests to our own API (prevent token leakage to third parties)
                    if (IsAllowedAbsoluteUrl(url))
                    {
                        // Only the headers on the shared client's defaults are copied, each with
                        // all of its values. Headers set per request elsewhere are not seen here.
                        if (http.DefaultRequestHeaders.Contains("Authorization"))
                        {
                            var authValues = http.DefaultRequestHeaders.GetValues("Authorization");
                            tempClient.DefaultRequestHeaders.Add("Authorization", authValues);
                        }

                        // The second forwarded header is the custom token header, copied under its
                        // own name.
                        if (http.DefaultRequestHeaders.Contains("Eldanor-Token"))
                        {
                            var tokenValues = http.DefaultRequestHeaders.GetValues("Eldanor-Token");
                            tempClient.DefaultRequestHeaders.Add("Eldanor-Token", tokenValues);
                        }
                    }

                    // Identify as API consumer
                    tempClient.DefaultRequestHeaders.Add("Eldanor-Absence", "1");
                    response = await tempClient.GetAsync(url);
                }
                else
                {
                    // Relative URLs resolve against http.BaseAddress and carry its default
                    // headers.
                    response = await http.GetAsync(url);
                }

                // The body is read before the status check. On a non-success status it is
                // discarded when EnsureSuccessStatusCode throws.
                var jsonString = await response.Content.ReadAsStringAsync();

                // Throws an HttpRequestException carrying the StatusCode, which the catch below
                // uses to pick a branch.
                response.EnsureSuccessStatusCode();

                // An empty or whitespace body gives default(T): null for classes, 0 for int, false
                // for bool. Nothing is cached.
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    return default;
                }

                // Check if response is HTML (common for error pages)
                if (jsonString.TrimStart().StartsWith('<'))
                {
                    // Any body whose first non-whitespace character is '<' is treated as markup. A
                    // notification is shown, default is returned and nothing is cached.
                    notifications.ShowErrorNotification("Server returned HTML instead of data. Please check your connection.");
                    return default;
                }

                try
                {
                    // Uses the serializer's default options, so JSON property names must match the
                    // model's property names case-sensitively.
                    var result = JsonSerializer.Deserialize<T>(jsonString);

                    // Cache the result
                    if (useCache && result != null)
                    {
                        // Null results are never cached. For a value-type T the check always
                        // passes, so a 0 or false from the server is cached like any other value.
                        SetCacheEntry(cacheKey, result);
                    }

                    return result;
                }
                catch (JsonException)
                {
                    // For List<T> types, if JSON is invalid, return empty collection instead of error
                    var type = typeof(T);
                    // Only List<T> gets this fallback. A body of {} fails to deserialize into a
                    // list and comes back as an empty list without a notification; for example,
                    // GetAsync<List<Grades>> on {} returns an empty List<Grades>. That empty list
                    // is not cached.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        if (jsonString.Trim() == "[]" || jsonString.Trim() == "{}")
                        {
                            return (T?)Activator.CreateInstance(type);
                        }
                    }

                    // Any other malformed body, or {} for a non-list type, gives default(T) after
                    // a notification.
                    notifications.ShowErrorNotification("Invalid data format received from server");
                    return default;
                }
            }
            catch (HttpRequestException httpEx)
            {
                // A 401 hands control to the session manager and returns default instead of
                // throwing, so list callers end up with their empty fallback.
                if (httpEx.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    await sessionManager.HandleExpiredTokenAsync();

                    return default;
                }
                // A 404 propagates without a notification. An exception thrown from one catch
                // clause is not caught by its sibling catch clauses, so the general handler below
                // does not run for it.
                if (httpEx.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw;
                }
                // Connection failures are recognized only by the message text. They trigger the
                // expired-token handling once (skipped if the session has already expired) and
                // return default without a notification.
                if (httpEx.Message.Contains("Failed to fetch") ||
                    httpEx.Message.Contains("ERR_CONNECTION_REFUSED") ||
                    httpEx.Message.Contains("Connection refused"))
                {
                    if (!sessionManager.IsSessionExpired())
                    {
                        await sessionManager.HandleExpiredTokenAsync();
                    }
                    return default;
                }
                else if (!sessionManager.IsSessionExpired())
                {
                    notifications.ShowErrorNotification("A network error occurred. Please check your connection.");
                }
                throw;
            }
            catch (Exception)
            {
                // Don't show error notifications during session expiration
                if (!sessionManager.IsSessionExpired())
                {
                    // Reached for non-HTTP failures, such as a timeout, which HttpClient reports
                    // as TaskCanceledException. JSON errors never get here because they are caught
                    // inside.
                    notifications.ShowErrorNotification("An error occurred while loading data. Please try again.");
                }

                // Re-throw to allow callers to handle exceptions appropriately
                throw;
            }
            finally
            {
                // Runs on every exit after WaitAsync, including early returns and rethrows, so
                // each acquired slot is released exactly once. Cache hits return before WaitAsync
                // and never reach here.
                _requestSemaphore.Release();
            }
        }

        // Helper method for POST requests
        private async Task<T?> PostAsync<T>(string endpoint, object? data = null)
        {
            // POST counterpart of GetAsync, without caching or the semaphore. It uses the same
            // header forwarding for absolute URLs and the same body checks. A 401 or a connection
            // failure is rethrown after the session handling instead of returning default, so
            // write methods stop there.
            try
            {
                HttpResponseMessage response;

                // Same absolute-URL branch as in GetAsync: headers are copied only for the
                // configured API host.
                if (endpoint.StartsWith("http://") || endpoint.StartsWith("https://"))
                {
                    using var tempClient = new HttpClient();

                    if (IsAllowedAbsoluteUrl(endpoint))
                    {
                        if (http.DefaultRequestHeaders.Contains("Authorization"))
                        {
                            var authValues = http.DefaultRequestHeaders.GetValues("Authorization");
                            tempClient.DefaultRequestHeaders.Add("Authorization", authValues);
                        }

                        if (http.DefaultRequestHeaders.Contains("Eldanor-Token"))
                        {
                            var tokenValues = http.DefaultRequestHeaders.GetValues("Eldanor-Token");
                            tempClient.DefaultRequestHeaders.Add("Eldanor-Token", tokenValues);
                        }
                    }

                    // Identify as API consumer
                    tempClient.DefaultRequestHeaders.Add("Eldanor-Absence", "1");
                    // Passing new JsonSerializerOptions() replaces the web defaults
                    // PostAsJsonAsync would otherwise apply, so property names are not
                    // camel-cased. SLI_ID goes out as SLI_ID and Note_ID as Note_ID.
                    response = await tempClient.PostAsJsonAsync(endpoint, data, new JsonSerializerOptions());
                }
                else
                {
                    // A null data argument is serialized as the JSON literal null.
                    response = await http.PostAsJsonAsync(endpoint, data, new JsonSerializerOptions());
                }



                // Read before the status check, as in GetAsync.
                var jsonString = await response.Content.ReadAsStringAsync();

                response.EnsureSuccessStatusCode();

                // Endpoints that answer with no body give default(T), so PostAsync<int> returns 0
                // and PostAsync<object> returns null.
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    return default;
                }

                // Check if response is HTML (common for error pages)
                if (jsonString.TrimStart().StartsWith('<'))
                {
                    notifications.ShowErrorNotification("Server returned HTML instead of data. Please check your connection.");
                    return default;
                }

                try
                {
                    // The result is not cached. Callers invalidate related GET entries themselves.
                    var result = JsonSerializer.Deserialize<T>(jsonString);
                    return result;
                }
                catch (JsonException)
                {
                    notifications.ShowErrorNotification("Invalid data format received from server");
                    return default;
                }
            }
            catch (HttpRequestException httpEx)
            {
                if (httpEx.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Unlike GetAsync, the 401 is rethrown after the session manager runs, so the
                    // calling action never reaches its cache invalidation or success message.
                    await sessionManager.HandleExpiredTokenAsync();
                    throw;
                }
                if (httpEx.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw;
                }
                // Connection failures get the same expired-token handling as in GetAsync but still
                // propagate.
                if (httpEx.Message.Contains("Failed to fetch") ||
                    httpEx.Message.Contains("ERR_CONNECTION_REFUSED") ||
                    httpEx.Message.Contains("Connection refused"))
                {
                    if (!sessionManager.IsSessionExpired())
                    {
                        await sessionManager.HandleExpiredTokenAsync();
                    }
                    throw;
                }
                else if (!sessionManager.IsSessionExpired())
                {
                    notifications.ShowErrorNotification("A network error occurred. Please check your connection.");
                }
                throw;
            }
            catch (Exception)
            {
                // Covers non-HTTP failures such as timeouts, with wording for submissions. The
                // exception always propagates.
                if (!sessionManager.IsSessionExpired())
                {
                    notifications.ShowErrorNotification("An error occurred while submitting data. Please try again.");
                }
                throw;
            }
        }

        /// <summary>
        /// Appends key=value pairs joined by '&amp;' after a single '?', without escaping. With
        /// null or empty parameters the key is the bare endpoint, so an empty dictionary and a null
        /// argument give the same key. Example: endpoint E with {searchObject: 7A, activeOnly:
        /// true} gives E?searchObject=7A&amp;activeOnly=true.
        /// </summary>
        private static string BuildCacheKey(string endpoint, Dictionary<string, string>? parameters)
        {
            var key = endpoint;
            if (parameters != null && parameters.Count > 0)
            {
                var paramString = string.Join("&", parameters.Select(p => $"{p.Key}={p.Value}"));
                key += $"?{paramString}";
            }
            return key;
        }

        /// <summary>
        /// Both dictionaries must hold the key, and the entry must be younger than maxAge by the
        /// local clock. Expired entries are not removed here; they stay until overwritten,
        /// invalidated or evicted.
        /// </summary>
        private bool IsCacheValid(string key, TimeSpan maxAge)
        {
            return _cache.ContainsKey(key) &&
                   _cacheTimestamps.TryGetValue(key, out var timestamp) &&
                   DateTime.Now - timestamp < maxAge;
        }

        /// <summary>
        /// Overwrites any existing value and stamps it with the current time. When the count passes
        /// MaxCacheEntries, the oldest stamps are removed until 500 remain; for example, at 503
        /// entries the three oldest go. The new entry has the latest stamp, so it survives unless
        /// stamps tie.
        /// </summary>
        private void SetCacheEntry(string key, object value)
        {
            _cache[key] = value;
            _cacheTimestamps[key] = DateTime.Now;

            if (_cache.Count > MaxCacheEntries)
            {
                var keysToRemove = _cacheTimestamps
                    .OrderBy(kvp => kvp.Value)
                    .Take(_cache.Count - MaxCacheEntries)
                    .Select(kvp => kvp.Key)
                    .ToList();

                foreach (var k in keysToRemove)
                {
                    _cache.TryRemove(k, out _);
                    _cacheTimestamps.TryRemove(k, out _);
                }
            }
        }

        /// <summary>
        /// Escapes each value with Uri.EscapeDataString but leaves keys unescaped. It joins with
        /// '&amp;' if the endpoint already contains '?'. Example: GetStudentInfo with {student: a
        /// b} gives GetStudentInfo?student=a%20b.
        /// </summary>
        private static string BuildUrl(string endpoint, Dictionary<string, string>? parameters)
        {
            var url = endpoint;
            if (parameters != null && parameters.Count > 0)
            {
                var paramString = string.Join("&", parameters.Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}"));
                url += (url.Contains('?') ? "&" : "?") + paramString;
            }
            return url;
        }

        /// <summary>
        /// A blank pattern clears everything. Otherwise every key containing the pattern as a
        /// case-sensitive substring is removed. Keys start with the endpoint path, so
        /// HOST_URL_STUDENT + GetStudentInfo removes that endpoint's entries for every student, not
        /// just one.
        /// </summary>
        public void InvalidateCache(string pattern = "")
        {
            if (string.IsNullOrWhiteSpace(pattern))
            {
                _cache.Clear();
                _cacheTimestamps.Clear();
            }
            else
            {
                var keysToRemove = _cache.Keys.Where(k => k.Contains(pattern)).ToList();
                foreach (var key in keysToRemove)
                {
                    _cache.TryRemove(key, out _);
                    _cacheTimestamps.TryRemove(key, out _);
                }
            }
        }

        /// <summary>
        /// Checks whether an absolute URL targets the configured API host (same host as http.BaseAddress).
        /// Prevents token leakage to third-party URLs while allowing local dev and any deployment host.
        /// </summary>
        private bool IsAllowedAbsoluteUrl(string url)
        {
            // Strings that don't parse as absolute URIs are rejected, so their requests go out
            // without auth headers.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;

            var baseAddress = http.BaseAddress;
            // Only the host name is compared, ignoring case. Scheme and port are not checked, so
            // the same host on another port still gets the headers. A client with no BaseAddress
            // never forwards them.
            if (baseAddress != null && uri.Host.Equals(baseAddress.Host, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        // ========== COMMON DATA METHODS ==========

        public async Task<List<ReportInterval>> GetReportPeriodsAsync()
        {
            // Cached for an hour under this fixed key, on top of GetAsync's five-minute entry
            // keyed by the full path. A null or failed fetch is cached as an empty list, so it
            // stays empty for the hour unless invalidated.
            var cacheKey = "GetReportIntervals";
            var cacheExpiration = TimeSpan.FromHours(1);

            if (IsCacheValid(cacheKey, cacheExpiration))
            {
                // The fixed key has no path prefix, so it never collides with GetAsync's keys; it
                // is always written as List<ReportInterval>.
                return (List<ReportInterval>)_cache[cacheKey];
            }

            var result = await GetAsync<List<ReportInterval>>(HOST_URL_COMMON + "GetReportIntervals") ?? new List<ReportInterval>();
            SetCacheEntry(cacheKey, result);
            return result;
        }

        /// <summary>
        /// CultureInfoName is added only when given, so null and a call without the argument share
        /// the bare key. Cached for the default five minutes.
        /// </summary>
        public async Task<UserInfoResponse> GetSiteSettingsAsync(string? CultureInfoName = null)
        {
            Dictionary<string, string>? parameters = null;
            if (CultureInfoName != null)
            {
                parameters = new Dictionary<string, string> { { "CultureInfoName", CultureInfoName } };
            }

            var result = await GetAsync<UserInfoResponse>(HOST_URL_COMMON + "GetUserInfo", parameters);
            // Any default result, including the 401 path and empty, HTML or invalid bodies,
            // surfaces here as an Exception.
            return result ?? throw new Exception("Failed to load settings");
        }

        public async Task<List<ELDANOR.Data.Models.Localization.Translation>> GetTranslations()
        {
            // Bypasses the cache, so each call fetches the translations again.
            var result = await GetAsync<List<ELDANOR.Data.Models.Localization.Translation>>(HOST_URL_COMMON + "TranslationsAttendance", null, useCache: false);
            return result ?? new List<ELDANOR.Data.Models.Localization.Translation>();
        }

        public async Task<int> GetTodaySickCountAsync()
        {
            var cacheExpiration = TimeSpan.FromMinutes(5);

            // GetAsync<int> returns 0 for an empty body or a 401, so those look the same as a real
            // zero count. The explicit five minutes matches the default.
            return await GetAsync<int>(HOST_URL_COMMON + "GetTodaysSick", null, useCache: true, cacheExpiration);
        }

        // ========== STUDENT-SPECIFIC METHODS ==========

        public async Task<Student> GetStudentInfoAsync(string studentId)
        {
            // This endpoint takes the parameter name student, not searchObject. Its ten-minute
            // entries are cleared by SendSmsAsync, CreateBeAwareNoteAsync,
            // SaveExtendedMunicipalityAccessAsync and GiveAbsenceReasonAsync.
            var parameters = new Dictionary<string, string>
            {
                { "student", studentId }
            };

            var result = await GetAsync<Student>(HOST_URL_STUDENT + "GetStudentInfo", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            // Returns an empty Student instead of null when nothing usable came back.
            return result ?? new Student();
        }

        public async Task<AbsenceDaysResult> GetStudentTendencyAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            // Dates are sent as yyyy-MM-dd with the time dropped, so two calls on the same days
            // but different times of day share one request and cache key.
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            var result = await GetAsync<AbsenceDaysResult>(HOST_URL_STUDENT + "GetStudentTendency", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new AbsenceDaysResult();
        }

        public async Task<BarChartResult> GetStudentBarChartAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Uses the default five-minute lifetime, while the tendency call with the same
            // arguments keeps its entry for ten.
            var result = await GetAsync<BarChartResult>(HOST_URL_STUDENT + "GetStudentBarChart", parameters);
            return result ?? new BarChartResult();
        }

        public async Task<List<StudentAbsencePrDay>> GetStudentAbsencePrDayAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // No activeOnly flag is sent for per-day absence.
            var result = await GetAsync<List<StudentAbsencePrDay>>(HOST_URL_STUDENT + "GetStudentAbsencePrDay", parameters);
            return result ?? new List<StudentAbsencePrDay>();
        }

        public async Task<AbsenceData> GetStudentAbsenceAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Maps a single AbsenceData, unlike the list-returning calls around it.
            var result = await GetAsync<AbsenceData>(HOST_URL_STUDENT + "GetStudentAbsence", parameters);
            return result ?? new AbsenceData();
        }

        public async Task<List<NewNote>> GetStudentNotesForStudents(string studentId, DateTime startDate, DateTime endDate)
        {
            // activeOnly is fixed to true. Apart from that, the parameters match
            // GetStudentNotesAsync, which calls a different endpoint.
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", "true" }
            };

            var result = await GetAsync<List<NewNote>>(HOST_URL_STUDENT + "GetStudentNotesForStudents", parameters);
            return result ?? new List<NewNote>();
        }

        public async Task<List<NewNote>> GetStudentNotesAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            var result = await GetAsync<List<NewNote>>(HOST_URL_STUDENT + "GetStudentNotes", parameters);
            return result ?? new List<NewNote>();
        }

        public async Task<List<NewNote>> GetStudentNotesForTooltipAsync(int sliId, DateTime fromDate, DateTime toDate)
        {
            // This endpoint takes a numeric SLI_ID and the capitalized names FromDate and ToDate
            // instead of searchObject, startDate and endDate.
            var parameters = new Dictionary<string, string>
            {
                { "SLI_ID", sliId.ToString() },
                { "FromDate", fromDate.ToString("yyyy-MM-dd") },
                { "ToDate", toDate.ToString("yyyy-MM-dd") }
            };

            var result = await GetAsync<List<NewNote>>(HOST_URL_STUDENT + "GetStudentNotesForTooltip", parameters);
            return result ?? new List<NewNote>();
        }

        public async Task<List<StudentAbsencePrActivity>> GetStudentAbsencePrActivityAsync(string studentId, DateTime startDate, DateTime endDate, bool activeOnly = true)
        {
            // Lowercased to true or false because bool.ToString gives True or False.
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            var result = await GetAsync<List<StudentAbsencePrActivity>>(HOST_URL_STUDENT + "GetStudentAbsencePrActivity", parameters);
            return result ?? new List<StudentAbsencePrActivity>();
        }

        public async Task<List<StudentAbsencePrCourse>> GetStudentAbsencePrCourseAsync(string studentId, DateTime startDate, DateTime endDate, bool activeOnly = true)
        {
            // Same parameter set as the per-activity call, with activeOnly lowercased.
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            var result = await GetAsync<List<StudentAbsencePrCourse>>(HOST_URL_STUDENT + "GetStudentAbsencePrCourse", parameters);
            return result ?? new List<StudentAbsencePrCourse>();
        }

        public async Task<List<SmsMessage>> GetStudentSmsAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Cached for the default five minutes; sending a message through SendSmsAsync does not
            // clear these entries.
            var result = await GetAsync<List<SmsMessage>>(HOST_URL_STUDENT + "GetStudentSms", parameters);
            return result ?? new List<SmsMessage>();
        }

        public async Task<List<AbsenceEvent>> GetStudentRegisteredAbsenceAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Calls the New variant of the route. GiveAbsenceReasonAsync's pattern
            // GetStudentRegisteredAbsence is a prefix of this path, so its substring match clears
            // these entries too.
            var result = await GetAsync<List<AbsenceEvent>>(HOST_URL_STUDENT + "GetStudentRegisteredAbsenceNew", parameters);
            return result ?? new List<AbsenceEvent>();
        }

        public async Task<List<Grades>> GetStudentGradesAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", studentId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Grades keep their entry for ten minutes instead of the default five.
            var result = await GetAsync<List<Grades>>(HOST_URL_STUDENT + "GetStudentGrades", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<Grades>();
        }

        // ========== ACTION METHODS ==========

        public async Task SendSmsAsync(string studentId, string message, bool isSms, bool isEmail, string emailSubject = "", bool confidential = false, bool allowReply = false)
        {
            // The anonymous members become JSON keys exactly as named, so studentId goes out as
            // student.
            var sendData = new
            {
                message,
                student = studentId,
                confidential,
                allowReply,
                isSms,
                isEmail,
                emailSubject
            };

            await PostAsync<object>(HOST_URL_STUDENT + "SendMessageToStudent", sendData);
            // Runs only if the POST did not throw. The pattern has no parameters, so cached info
            // for every student is dropped.
            InvalidateCache(HOST_URL_STUDENT + "GetStudentInfo");
        }

        public async Task<List<SMSTemplate>> GetSmsTemplatesAsync()
        {
            // Held for 24 hours. No write method here clears it; only expiry, eviction or a blank
            // InvalidateCache removes it.
            var cacheExpiration = TimeSpan.FromHours(24);

            var result = await GetAsync<List<SMSTemplate>>(HOST_URL_COMMON + "GetSMSTemplates", null, useCache: true, cacheExpiration);
            return result ?? new List<SMSTemplate>();
        }

        public async Task AddToMonitoringAsync(int sliId, string reason, bool wantEmails = false, bool wantSms = false, bool tooLate = false, bool legal = false, bool illegal = false, DateTime? endDate = null, bool isAbsenceLimit = false, int absenceLimit = 0, DateTime? absenceLimitFrom = null, DateTime? absenceLimitTo = null)
        {
            // One timestamp is used for both absence-limit bounds, so they are equal when neither
            // is given. endDate is sent as null when absent.
            var now = DateTime.Now;
            var data = new
            {
                SLI_ID = sliId,
                endDate = endDate,
                reason = reason,
                wantEmails = wantEmails,
                wantSms = wantSms,
                tooLate = tooLate,
                legal = legal,
                illegal = illegal,
                isAbsenceLimit = isAbsenceLimit,
                absenceLimit = absenceLimit,
                absenceLimitFrom = absenceLimitFrom ?? now,
                absenceLimitTo = absenceLimitTo ?? now
            };

            await PostAsync<object>(HOST_URL_STUDENT + "WatchStudent", data);
            // The patterns use the common area because GetMonitoredStudentsAsync and
            // IsStudentMonitoredAsync read from there, even though the write goes to the student
            // area.
            InvalidateCache(HOST_URL_COMMON + "GetMonitoredStudents");
            InvalidateCache(HOST_URL_COMMON + "IsStudentMonitored");
        }

        public async Task RemoveFromMonitoringAsync(int sliId)
        {
            // Sends only the id and clears the same two monitored caches as AddToMonitoringAsync.
            var data = new { SLI_ID = sliId };
            await PostAsync<object>(HOST_URL_STUDENT + "RemovedMonitored", data);
            InvalidateCache(HOST_URL_COMMON + "GetMonitoredStudents");
            InvalidateCache(HOST_URL_COMMON + "IsStudentMonitored");
        }


        // ========== ACTIVITY METHODS ==========

        public async Task<ActivityDetails> GetActivityInfoAsync(string activityId, DateTime startDate, DateTime endDate)
        {
            // Builds the details on the client from per-student rows. activeOnly is fixed to true,
            // and the rows are cached for ten minutes under GetActivityStudents.
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", "true" }
            };

            var students = await GetAsync<List<AbsenceData>>(HOST_URL_ACTIVITY + "GetActivityStudents", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            var studentsData = students ?? new List<AbsenceData>();

            // Calculate statistics from student data
            var legalAbsence = studentsData.Sum(s => s.Legal);
            // Each total is a plain sum over the rows. An empty list gives 0 for all of them.
            var illegalAbsence = studentsData.Sum(s => s.Illegal);
            var lateMinutes = studentsData.Sum(s => s.Late);
            var presentMinutes = studentsData.Sum(s => s.Present);
            var totalMinutes = studentsData.Sum(s => s.TotalMinutes);

            // When the rows carry no total minutes, it is rebuilt from the parts: legal 30,
            // illegal 20, late 10 and present 400 give 460. With no students everything stays 0.
            if (totalMinutes == 0)
                totalMinutes = presentMinutes + legalAbsence + illegalAbsence + lateMinutes;

            // AvailableMinutes is set to the same value as TotalMinutes, and the description
            // repeats the activity id.
            return new ActivityDetails
            {
                ActivityCode = activityId,
                Description = activityId, // Using activity ID as description
                TotalStudents = studentsData.Count,
                Students = studentsData,
                LegalAbsence = legalAbsence,
                IllegalAbsence = illegalAbsence,
                LateMinutes = lateMinutes,
                PresentMinutes = presentMinutes,
                TotalMinutes = totalMinutes,
                AvailableMinutes = totalMinutes,
            };
        }

        public async Task<List<TeacherActivity>> GetTeacherActivitiesAsync(bool onlyActive)
        {
            var now = DateTime.Now;
            // The range runs from the first day of the current year to today by the local clock,
            // so the endDate in the cache key changes each day.
            var startOfYear = new DateTime(now.Year, 1, 1);

            var parameters = new Dictionary<string, string>
            {
                { "startDate", startOfYear.ToString("yyyy-MM-dd") },
                { "endDate", now.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() }
            };

            // The flag comes from the caller and is lowercased like the other boolean parameters.
            var result = await GetAsync<List<TeacherActivity>>(HOST_URL_ACTIVITY + "GetMyActivities", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<TeacherActivity>();
        }

        public async Task<AbsenceDaysResult> GetActivityTendencyAsync(string activityId, DateTime startDate, DateTime endDate, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // Cached for ten minutes. The route string is sent exactly as written.
            var result = await GetAsync<AbsenceDaysResult>(HOST_URL_ACTIVITY + "GetActivtyTendency", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new AbsenceDaysResult();
        }

        public async Task<BarChartResult> GetActivityBarChartAsync(string activityId, DateTime startDate, DateTime endDate, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // The activity bar chart is cached for ten minutes, unlike the student bar chart's
            // default five.
            var result = await GetAsync<BarChartResult>(HOST_URL_ACTIVITY + "GetActivityBarChart", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new BarChartResult();
        }

        public async Task<List<CourseType>> GetActivityCoursesAsync(string activityId, DateTime startDate, DateTime endDate, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // Returns CourseType rows for the activity over the date range.
            var result = await GetAsync<List<CourseType>>(HOST_URL_ACTIVITY + "GetActivityCourses", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<CourseType>();
        }

        public async Task<List<AbsenceEvent>> GetActivityRegisteredAbsenceAsync(string activityId, DateTime startDate, DateTime endDate, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // Uses the default five-minute lifetime.
            var result = await GetAsync<List<AbsenceEvent>>(HOST_URL_ACTIVITY + "GetActivityRegisteredAbsence", parameters);
            return result ?? new List<AbsenceEvent>();
        }

        public async Task<AbsenceDaysResult> GetCourseTendencyAsync(string courseId, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", courseId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() }
            };

            // Course tendency sends the course id as searchObject with the lowercased flag.
            var result = await GetAsync<AbsenceDaysResult>(HOST_URL_COURSE + "GetCourseTendency", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new AbsenceDaysResult();
        }

        public async Task<List<CourseType>> GetTeacherCoursesAsync(string searchObject, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() }
            };

            // The caller's searchObject is passed through unchanged.
            var result = await GetAsync<List<CourseType>>(HOST_URL_COURSE + "GetMyCourses", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<CourseType>();
        }

        public async Task<List<UserLocation>> GetGeoMapDataAsync(DateTime startDate, DateTime endDate, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // No search object is sent; the geo map is cached for 30 minutes.
            var result = await GetAsync<List<UserLocation>>(HOST_URL_SCHOOL + "GetGeoMap", parameters, cacheExpiration: TimeSpan.FromMinutes(30));
            return result ?? new List<UserLocation>();
        }

        public async Task<List<HeatMapRow>> GetHeatMapDataAsync(string searchObject, ELDANOR.Common.ObjectTypes ObjectType, DateTime startDate, DateTime endDate, bool activeOnly = true)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "ObjectType", ((int)ObjectType).ToString() },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            var result = await GetAsync<List<HeatMapRow>>(HOST_URL_COMMON + "GetHeatMap", parameters, cacheExpiration: TimeSpan.FromMinutes(15));
            return result ?? new List<HeatMapRow>();
        }

        public async Task<AbsenceDaysResult> GetTodaysAbsenceAsync(bool activeOnly = false)
        {
            // No dates are sent, only the flag, which defaults to false here unlike most methods.
            var parameters = new Dictionary<string, string>
            {
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            var result = await GetAsync<AbsenceDaysResult>(HOST_URL_SCHOOL + "GetTodaysAbsence", parameters, cacheExpiration: TimeSpan.FromMinutes(5));
            return result ?? new AbsenceDaysResult();
        }

        public async Task<AbsenceDaysResult> GetAbsenceDaysSchoolAsync(DateTime startDate, DateTime endDate, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // Cached for 15 minutes under the school area.
            var result = await GetAsync<AbsenceDaysResult>(HOST_URL_SCHOOL + "GetAbsenceDaysSchool", parameters, cacheExpiration: TimeSpan.FromMinutes(15));
            return result ?? new AbsenceDaysResult();
        }

        public async Task<List<MissingRegistration>> GetSchoolMissingRegistrationsAsync(DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Missing-registration lists for the school, the approved-without-registration list
            // and the teacher list each get their own ten-minute entry.
            var result = await GetAsync<List<MissingRegistration>>(HOST_URL_SCHOOL + "GetSchoolMissingRegistrations", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<MissingRegistration>();
        }

        public async Task<List<MissingRegistration>> GetSchoolApprovedNoRegAsync(DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            var result = await GetAsync<List<MissingRegistration>>(HOST_URL_SCHOOL + "GetSchoolApprovedNoReg", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<MissingRegistration>();
        }

        public async Task<List<MissingRegistration>> GetTeacherMissingRegistrationsAsync(DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            var result = await GetAsync<List<MissingRegistration>>(HOST_URL_TEACHER + "GetTeacherMissingRegistrations", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<MissingRegistration>();
        }

        public async Task<List<AbsenceData>> GetMonitoredStudentsAsync(DateTime startDate, DateTime endDate)
        {
            // activeOnly is fixed to true. These five-minute entries are cleared when monitoring
            // is added or removed.
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", "true" }
            };

            var result = await GetAsync<List<AbsenceData>>(HOST_URL_COMMON + "GetMonitoredStudents", parameters, cacheExpiration: TimeSpan.FromMinutes(5));
            return result ?? new List<AbsenceData>();
        }

        public async Task<bool> IsStudentMonitoredAsync(int SLI_ID)
        {
            var parameters = new Dictionary<string, string>
            {
                { "SLI_ID", SLI_ID.ToString() }
            };

            // GetAsync<bool> gives false for an empty body or a 401, so callers can't tell those
            // apart from a student who is not monitored. The false is cached like any value.
            return await GetAsync<bool>(HOST_URL_COMMON + "IsStudentMonitored", parameters, cacheExpiration: TimeSpan.FromMinutes(5));
        }

        public async Task<AbsenceDaysResult> GetTeacherTendencyAsync(string searchObject, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString() }
            };

            var result = await GetAsync<AbsenceDaysResult>(HOST_URL_TEACHER + "GetTeacherTendency", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new AbsenceDaysResult();
        }

        public async Task<List<FollowupData>> GetAbsenceFollowUpAsync(DateTime startDate, DateTime endDate, ActivityTypeSearch searchObject)
        {
            var parameters = new Dictionary<string, string>
            {
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "searchObject", System.Text.Json.JsonSerializer.Serialize(searchObject) }
            };

            // MarkFollowUpAsync clears these entries.
            var result = await GetAsync<List<FollowupData>>(HOST_URL_STUDENT + "GetAbsenceFollowUp", parameters, cacheExpiration: TimeSpan.FromMinutes(5));
            return result ?? new List<FollowupData>();
        }

        public async Task<List<ContinuousDaysResult>> GetActivityContinuousDaysAsync(string activityId, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            try
            {
                // The aggregated result is cached under this fixed-format key, while the raw fetch
                // passes useCache: false, so only the calculator's output is stored.
                var cacheKey = $"ContinuousDays_{activityId}_{startDate:yyyy-MM-dd}_{endDate:yyyy-MM-dd}_{onlyActive}";
                var cacheExpiration = TimeSpan.FromMinutes(10);

                if (IsCacheValid(cacheKey, cacheExpiration))
                {
                    return (List<ContinuousDaysResult>)_cache[cacheKey];
                }

                var parameters = new Dictionary<string, string>
                {
                    { "searchObject", activityId },
                    { "startDate", startDate.ToString("yyyy-MM-dd") },
                    { "endDate", endDate.ToString("yyyy-MM-dd") },
                    { "activeOnly", onlyActive.ToString().ToLower() }
                };

                var originalData = await GetAsync<List<ContinuousDay>>(HOST_URL_ACTIVITY + "GetActivityContinuousDays", parameters, useCache: false);

                // Empty input returns a new list without caching, so the next call fetches again.
                if (originalData == null || originalData.Count == 0)
                {
                    return new List<ContinuousDaysResult>();
                }

                // Collapses the per-day rows into ContinuousDaysResult items before caching.
                var aggregatedData = ContinuousDaysCalculator.CalculateConsecutiveDays(originalData);
                SetCacheEntry(cacheKey, aggregatedData);
                return aggregatedData;
            }
            catch (Exception)
            {
                // Every exception ends here, including a 404 or network error rethrown by
                // GetAsync, so the caller always gets a list. GetAsync may already have shown its
                // own notification.
                notifications.ShowErrorNotification("Failed to load continuous absence days data");
                return new List<ContinuousDaysResult>();
            }
        }

        public async Task<List<ContinuousDaysResult>> GetStudentContinuousDaysAsync(string studentId, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Unlike the activity variant, the id goes in a parameter named student and no
                // activeOnly flag is sent.
                var cacheKey = $"StudentContinuousDays_{studentId}_{startDate:yyyy-MM-dd}_{endDate:yyyy-MM-dd}";
                var cacheExpiration = TimeSpan.FromMinutes(10);

                if (IsCacheValid(cacheKey, cacheExpiration))
                {
                    return (List<ContinuousDaysResult>)_cache[cacheKey];
                }

                var parameters = new Dictionary<string, string>
                {
                    { "student", studentId },
                    { "startDate", startDate.ToString("yyyy-MM-dd") },
                    { "endDate", endDate.ToString("yyyy-MM-dd") }
                };

                var originalData = await GetAsync<List<ContinuousDay>>(HOST_URL_STUDENT + "GetStudentContinuousDays", parameters, useCache: false);

                if (originalData == null || originalData.Count == 0)
                {
                    return new List<ContinuousDaysResult>();
                }

                var aggregatedData = ContinuousDaysCalculator.CalculateConsecutiveDays(originalData);
                SetCacheEntry(cacheKey, aggregatedData);
                return aggregatedData;
            }
            catch (Exception)
            {
                // Failures are swallowed without a notification of their own.
                return new List<ContinuousDaysResult>();
            }
        }

        public async Task<List<Institute>> GetInstitutesAsync()
        {
            var cacheKey = "institutes";
            var cacheExpiration = TimeSpan.FromHours(1);

            // Same validity test as IsCacheValid, written inline. A value of another type under
            // this key yields an empty list instead of an exception.
            if (_cache.TryGetValue(cacheKey, out var cached) && _cacheTimestamps.TryGetValue(cacheKey, out var timestamp) &&
                DateTime.Now - timestamp < cacheExpiration)
            {
                return cached as List<Institute> ?? new List<Institute>();
            }

            // The path sits outside the area prefixes. The empty dictionary adds no query string,
            // and useCache: false leaves only the fixed-key entry.
            var result = await GetAsync<List<Institute>>(Endpoint + "ExportData/GetInstitutes", new Dictionary<string, string>(), useCache: false) ?? new List<Institute>();
            SetCacheEntry(cacheKey, result);

            return result;
        }

        public async Task<int> ExportDataToCSVAsync(CsvExportRequest request)
        {
            var exportRequest = new
            {
                fromDate = request.FromDate,
                toDate = request.ToDate,
                entityName = request.EntityName,
                categories = request.Categories
            };

            // A 0 result comes from either the server's answer or an empty, HTML or invalid body.
            var result = await PostAsync<int>(Endpoint + "ExportData/ExportCSV", exportRequest);
            // Clears the fixed-key file list so the new file shows up. This runs whenever the POST
            // returned, including when it returned 0.
            InvalidateCache("exportedFiles");

            // Only a positive result counts as success.
            if (result > 0)
            {
                notifications.ShowSuccessNotification("CSV export completed successfully.");
            }
            else
            {
                notifications.ShowErrorNotification("CSV export failed. Please try again.");
            }

            return result;
        }

        public async Task<List<ExportedFile>> GetExportedFileListAsync()
        {
            var cacheKey = "exportedFiles";
            // Two-minute lifetime; ExportDataToCSVAsync clears it sooner.
            var cacheExpiration = TimeSpan.FromMinutes(2);

            if (_cache.TryGetValue(cacheKey, out var cached) && _cacheTimestamps.TryGetValue(cacheKey, out var timestamp) &&
                DateTime.Now - timestamp < cacheExpiration)
            {
                return cached as List<ExportedFile> ?? new List<ExportedFile>();
            }

            var result = await GetAsync<List<ExportedFile>>(Endpoint + "ExportData/GetExportedFiles", null, useCache: false) ?? new List<ExportedFile>();
            SetCacheEntry(cacheKey, result);

            return result;
        }

        public async Task SendBulkSMSAsync(List<int> SLI_IDs, string message, bool confidential = false, bool allowReply = false, bool isSms = true, bool isEmail = false, string emailSubject = "")
        {
            // Defaults to SMS only (isSms true, isEmail false). No cache is cleared afterwards.
            var sendData = new
            {
                message = message,
                SLI_IDs = SLI_IDs,
                confidential = confidential,
                allowReply = allowReply,
                isSms = isSms,
                isEmail = isEmail,
                emailSubject = emailSubject
            };

            await PostAsync<object>(HOST_URL_STUDENT + "SendMessageToStudents", sendData);
        }

        public async Task MarkFollowUpAsync(MarkFollowUp MarkFollowUp)
        {
            // The model is posted as is, so its property names are sent as declared.
            await PostAsync<object>(HOST_URL_STUDENT + "MarkFollowUp", MarkFollowUp);
            InvalidateCache(HOST_URL_STUDENT + "GetAbsenceFollowUp");
        }

        public async Task CreateBeAwareNoteAsync(string noteText, int sliId)
        {
            var payload = new
            {
                noteText = noteText,
                sliId = sliId
            };
            await PostAsync<object>(HOST_URL_STUDENT + "CreateBeAwareNote", payload);
            // Runs only if the POST succeeded, and drops cached info for all students.
            InvalidateCache(HOST_URL_STUDENT + "GetStudentInfo");

            // Blank text is reported as a deletion. The text itself is sent unchanged, so the
            // endpoint receives the blank string.
            if (string.IsNullOrWhiteSpace(noteText))
                notifications.ShowSuccessNotification("Be Aware note deleted successfully");
            else
                notifications.ShowSuccessNotification("Be Aware note saved successfully");
        }

        public async Task SaveExtendedMunicipalityAccessAsync(int sliId, DateTime? searchableCvDate, DateTime? independentUseOfJobLogDate)
        {
            // Null dates are sent as JSON null; other dates go as yyyy-MM-dd strings with the time
            // discarded.
            var payload = new
            {
                SLI_ID = sliId,
                municipalityCvSearchDayLimit = searchableCvDate?.ToString("yyyy-MM-dd"),
                studentMunicipalityAPIPermission = independentUseOfJobLogDate?.ToString("yyyy-MM-dd")
            };
            await PostAsync<object>(HOST_URL_STUDENT + "SaveExtendedMunicipalityAccess", payload);
            InvalidateCache(HOST_URL_STUDENT + "GetStudentInfo");
            notifications.ShowSuccessNotification("Municipality access settings saved");
        }

        public async Task GiveAbsenceReasonAsync(long SLI_ID, string Username, string reason, string eventId, int serverId, bool giveAllDay)
        {
            // The username goes in student and the numeric id in SLI_ID.
            var data = new StudentReasonRequest
            {
                student = Username,
                SLI_ID = SLI_ID,
                reason = reason,
                eventId = eventId,
                serverId = serverId,
                giveAllDay = giveAllDay,
            };

            await PostAsync<object>(HOST_URL_STUDENT + "GiveStudentReason", data);

            // Invalidate relevant caches after giving reason
            InvalidateCache(HOST_URL_STUDENT + "GetStudentRegisteredAbsence");
            InvalidateCache(HOST_URL_STUDENT + "GetStudentInfo");
        }

        public async Task<List<StudentAbsenceDaysInfo>> GetActivityStudentDaysAsync(string searchObject, DateTime from, DateTime to, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "startDate", from.ToString("yyyy-MM-dd") },
                { "endDate", to.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            // Per-student day rows for an activity, cached for ten minutes.
            var result = await GetAsync<List<StudentAbsenceDaysInfo>>(HOST_URL_ACTIVITY + "GetStudentDays", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<StudentAbsenceDaysInfo>();
        }

        public async Task<List<AbsenceData>> GetActivityCourseStudentsAsync(string activityId, string courseId, DateTime from, DateTime to, bool activeOnly)
        {
            // This endpoint takes the parameter names Activity and Course instead of searchObject.
            var parameters = new Dictionary<string, string>
            {
                { "Activity", activityId },
                { "Course", courseId },
                { "startDate", from.ToString("yyyy-MM-dd") },
                { "endDate", to.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            var result = await GetAsync<List<AbsenceData>>(HOST_URL_ACTIVITYCOURSE + "GetActivityCourse", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceData>();
        }

        public async Task<List<AbsenceData>> GetActivityStudentsAllAsync(string activityId, DateTime from, DateTime to, bool activeOnly)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", from.ToString("yyyy-MM-dd") },
                { "endDate", to.ToString("yyyy-MM-dd") },
                { "activeOnly", activeOnly.ToString().ToLower() }
            };

            var result = await GetAsync<List<AbsenceData>>(HOST_URL_ACTIVITY + "GetActivityStudentsAll", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceData>();
        }

        public async Task<List<AbsenceData>> GetHeadmasterCourseAbsenceAsync(string courseId, DateTime from, DateTime to)
        {
            // The course id is sent as courseId, not searchObject.
            var parameters = new Dictionary<string, string>
            {
                { "courseId", courseId },
                { "startDate", from.ToString("yyyy-MM-dd") },
                { "endDate", to.ToString("yyyy-MM-dd") }
            };

            var result = await GetAsync<List<AbsenceData>>(HOST_URL_SCHOOL + "GetHeadmasterCourseAbsence", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceData>();
        }

        public async Task<List<ProtocolRow>> GetActivityProtocolAsync(string activityId, DateTime from, DateTime to)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", from.ToString("yyyy-MM-dd") },
                { "endDate", to.ToString("yyyy-MM-dd") }
            };

            // The protocol rows are cached for ten minutes and sent without an activeOnly flag.
            var result = await GetAsync<List<ProtocolRow>>(HOST_URL_ACTIVITY + "GetActivityProtocol", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<ProtocolRow>();
        }

        public async Task<int> AddNoteAsync(int SLI_ID, string noteText, ELDANOR.Common.Absence.NoteType type, bool isVisibleForStudent = false)
        {
            var note = new
            {
                noteText = noteText,
                SLI_ID = SLI_ID,
                type = (int)type,
                isVisibleForStudent = isVisibleForStudent
            };

            // Returns the int the endpoint answers with, or 0 when the body is empty or
            // unreadable. Cached note lists are not cleared here.
            return await PostAsync<int>(HOST_URL_STUDENT + "CreateAbsenceNote", note);
        }

        public async Task UpdateNoteAsync(int noteId, int SLI_ID, string noteText, ELDANOR.Common.Absence.NoteType type, bool isVisibleForStudent, string userGroup)
        {
            var note = new
            {
                Note_ID = noteId,
                noteText = noteText,
                SLI_ID = SLI_ID,
                type = (int)type,
                userGroup = userGroup,
                isVisibleForStudent = isVisibleForStudent
            };

            // No cache is cleared after an update either.
            await PostAsync<object>(HOST_URL_STUDENT + "UpdateAbsenceNote", note);
        }

        public async Task DeleteNoteAsync(int noteId, string entityType, int SLI_ID)
        {
            // Identifies the note by id, entity type and SLI_ID, posted with their names as
            // written.
            var note = new { Note_ID = noteId, entityType = entityType, SLI_ID = SLI_ID };
            await PostAsync<object>(HOST_URL_STUDENT + "DeleteAbsenceNote", note);
        }

        // ========== NEW ENTITY NAME ENDPOINTS ==========

        public async Task<List<SearchableItem>> GetSearchableActivitiesAsync()
        {
            // Keeps its own 30-minute entry built from the full list. If that list was fetched 29
            // minutes earlier, this entry can serve data up to 59 minutes old.
            var cacheKey = "SearchableActivities";
            var cacheExpiration = TimeSpan.FromMinutes(30);

            if (IsCacheValid(cacheKey, cacheExpiration))
            {
                return (List<SearchableItem>)_cache[cacheKey];
            }

            var allSearchables = await GetAllSearchablesAsync() ?? new List<SearchableItem>();
            // Keeps items whose Type is exactly a, in the order of the sorted full list.
            var filteredResult = allSearchables?.Where(e => e.Type == "a")?.ToList() ?? new List<SearchableItem>();
            var result = filteredResult ?? new List<SearchableItem>();

            SetCacheEntry(cacheKey, result);
            return result;
        }

        public async Task<List<SearchableItem>> GetAllSearchablesAsync()
        {
            var cacheKey = "AllSearchables";
            var cacheExpiration = TimeSpan.FromMinutes(30);

            if (IsCacheValid(cacheKey, cacheExpiration))
            {
                return (List<SearchableItem>)_cache[cacheKey];
            }

            // Fetched with useCache: false, so only the sorted list below is cached under the
            // fixed key.
            var result = await GetAsync<List<SearchableItem>>(HOST_URL_COMMON + "GetSearchables", null, useCache: false) ?? new List<SearchableItem>();

            // Active items come first, because OrderByDescending on a bool puts true before false.
            // Within each group items sort by display name, with null treated as empty, using the
            // default culture-sensitive string comparer.
            result = result.OrderByDescending(i => i.IsActive).ThenBy(i => i.Displayname ?? "").ToList();

            SetCacheEntry(cacheKey, result);
            return result;
        }

        public async Task<List<string>> GetActivitiesAndActivityTypesAsync()
        {
            // Cached for ten minutes under the bare path, with no parameters.
            var result = await GetAsync<List<string>>(HOST_URL_STUDENT + "GetActivitiesAndActivityTypesNew", null, useCache: true, TimeSpan.FromMinutes(10));
            return result ?? new List<string>();
        }

        // ========== COURSE DETAILS METHODS ==========

        public async Task<List<AbsenceData>> GetCourseStudentsAsync(string courseId, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", courseId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() }
            };

            // Course students use the same four parameters as the other course calls.
            var result = await GetAsync<List<AbsenceData>>(HOST_URL_COURSE + "GetCourseStudents", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceData>();
        }

        public async Task<List<TeacherActivity>> GetCourseActivitiesAsync(string courseId, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", courseId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() }
            };

            var result = await GetAsync<List<TeacherActivity>>(HOST_URL_COURSE + "GetCourseActivites", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<TeacherActivity>();
        }

        public async Task<List<AbsenceData>> GetTeacherAbsenceAsync(string searchObject, DateTime startDate, DateTime endDate, bool onlyActive, bool CheckAllowed)
        {
            // CheckAllowed is lowercased and sent alongside the other flag.
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() },
                { "CheckAllowed", CheckAllowed.ToString().ToLower() }
            };

            var result = await GetAsync<List<AbsenceData>>(HOST_URL_TEACHER + "GetTeacherAbsence", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceData>();
        }

        public async Task<List<AbsenceData>> GetContactTeacherAbsenceReportAsync(string searchObject, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Contact-teacher reports come from the student area and are cached for ten minutes.
            var result = await GetAsync<List<AbsenceData>>(HOST_URL_STUDENT + "GetContactTeacherAbsenceReport", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceData>();
        }

        public async Task<CourseActivitiesModel> GetCourseActivitiesReportAsync(string searchObject, DateTime startDate, DateTime endDate, bool onlyActive)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject},
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") },
                { "activeOnly", onlyActive.ToString().ToLower() }
            };

            // Returns a single CourseActivitiesModel, empty when nothing usable came back.
            var result = await GetAsync<CourseActivitiesModel>(HOST_URL_COURSE + "GetCourseActivitiesReport", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new CourseActivitiesModel();
        }

        public async Task<List<AbsenceDataExtended>> GetCourseDetailsReportAsync(string activityId, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", activityId },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // The activity id is sent as searchObject to the student area's report.
            var result = await GetAsync<List<AbsenceDataExtended>>(HOST_URL_STUDENT + "GetCourseDetailsReport", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<AbsenceDataExtended>();
        }

        public async Task<List<CourseInfo>> GetStudentCourseFutureAsync(string searchObject, DateTime startDate, DateTime endDate)
        {
            var parameters = new Dictionary<string, string>
            {
                { "searchObject", searchObject },
                { "startDate", startDate.ToString("yyyy-MM-dd") },
                { "endDate", endDate.ToString("yyyy-MM-dd") }
            };

            // Future courses for the search object are cached for ten minutes like most report
            // calls.
            var result = await GetAsync<List<CourseInfo>>(HOST_URL_STUDENT + "GetStudentCourseFuture", parameters, cacheExpiration: TimeSpan.FromMinutes(10));
            return result ?? new List<CourseInfo>();
        }
    }
}
