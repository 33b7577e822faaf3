/*
 * Wraps five external parking-permit services behind nested static classes, each turning the
 * shared Registration model into that service's request format and back, with operations such as
 * create, fetch, update, delete and full listing that vary per service. Every public operation
 * builds an HTTP request or SOAP call, sends it through its class's own call helper, and maps
 * replies and error bodies onto ELDANORException codes such as license-not-found,
 * license-already-used or invalid plate, so callers can react the same way whichever service is
 * behind a registration. ParkingConnectionSettings supplies the credentials (CompanyKey and
 * Password) and the ID stamped onto returned registrations. The only shared state is QPark's
 * static token cache; each HTTP helper creates a new HttpClient per call. Several helpers recover
 * the HTTP status code by parsing the text of the HttpRequestException message instead of reading
 * it from the response.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using ELDANOR.API.ParkZone_ServiceReference;
using ELDANOR.Data.Models;
using ELDANOR.Data.Models.Parking;
using HtmlAgilityPack;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.ServiceModel;
using ELDANOR.API.Models.Apcoa;
using ELDANOR.API.Models;
using ELDANOR.Data.Utilities;
using System.ServiceModel.Channels;

namespace ELDANOR.API;
/// <summary>
/// Container for the per-service nested classes plus the status-code parser that their HTTP helpers
/// share.
/// </summary>
public class ParkingBase
{
    /// <summary>
    /// Parses the error message to finds the status code
    /// </summary>
    /// <param name="message">The message to check</param>
    /// <returns>Returns the statuscode from the error message</returns>
    private static HttpStatusCode? GetHttpStatusCodeFromErrorMessage(string message)
    {
        // The prefix match ignores case on both sides; any message without that prefix yields
        // null, so callers treat the error as having no known status and fall through to their
        // generic handling.
        if (!(message.ToLower().Contains("Response status code does not indicate success:".ToLower())))
        {
            //"Response status code does not indicate success: 302 (Found)"
            return null;
        }
        // Worked example: "Response status code does not indicate success: 404 (Not Found)." is
        // lowercased, the prefix is removed leaving " 404 (not found).", the text before '(' is
        // trimmed to "404", and the cast gives HttpStatusCode.NotFound.
        string statusCodeText = message.ToLower().Replace("Response status code does not indicate success:".ToLower(), "");
        // Depends on a '(' following the number; without one IndexOf returns -1 and Substring
        // throws ArgumentOutOfRangeException inside the caller's catch block.
        statusCodeText = statusCodeText.Substring(0, statusCodeText.IndexOf('(')).Trim();
        // Convert.ToInt32 throws FormatException if the text left before '(' is not a plain
        // integer.
        return (HttpStatusCode)Convert.ToInt32(statusCodeText);
    }

    // https://apis.cpparkingsystem.com/el/documentation
    public class CityParking
    {
        /// <summary>
        /// Endpoint names are appended directly to this base, so it must keep its trailing slash.
        /// </summary>
        public const string URL = "https://apis.cpparkingsystem.com/el/api/";

        /// <summary>
        /// Registers a license for the first plate, then reads it back through Get so the returned
        /// plate is the one the service stored; the passed Registration is changed and returned as
        /// the same instance, and Plates must hold at least one entry or the index throws.
        /// </summary>
        public async static Task<Registration> Create(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            // always_active is fixed to 1 for every new license, and id_number carries SLI_ID as
            // text so Get and GetRegistrations can parse it back.
            Models.CityParkingUser NewUser = new()
            {
                registration_no = User.Plates[0],
                user_name = User.Name,
                from_time = User.ValidFrom,
                email_address = User.Email,
                id_number = User.SLI_ID.ToString(),
                always_active = 1
            };
            // to_time is only filled when ValidTo has a value; otherwise the property keeps its
            // default.
            if (User.ValidTo != null)
            {
                NewUser.to_time = (DateTime)User.ValidTo;
            }
            string PostData = JsonSerializer.Serialize(NewUser);
            // CallWebService has already thrown for non-success statuses, so this body came with a
            // success status but may still describe an error in its fields.
            string resultStr = await CallWebService("register_license", ParkingConnectionSetting, PostData);
            Models.CityParkingResponse.Response result;
            try
            {
                result = JsonSerializer.Deserialize<Models.CityParkingResponse.Response>(resultStr);
            }
            catch (Exception ex)
            {
                // The raw body becomes the exception message so the unexpected reply is visible,
                // with the parse error kept as inner exception.
                throw new Exception(resultStr, ex);
            }

            // A case-insensitive match on this exact error text is turned into the already-used
            // code so callers can tell a duplicate license from other failures.
            if (result.error_message?.ToLower() == "License already issued".ToLower())
            {
                throw new ELDANORException(result.error_message, ELDANORExceptionCode.ExternalSystemParkingLicenseAlreadyUsed);
            }

            // Anything other than a data block whose response_key is "issued" (compared
            // case-insensitively) is reported as a generic failure carrying the raw reply.
            if (result.data == null || result.data.response_key.ToLower() != "issued")
            {
                throw new Exception(resultStr);
            }

            // reference_id is the handle that Get, Delete and later calls use to address this
            // license.
            User.UserIDFromParkingSystem = result.data.reference_id;
            // Get throws the not-found code if the service reports the new license without a
            // registration number, so Create fails instead of returning a plate-less registration.
            Registration existing = await Get(ParkingConnectionSetting, User.UserIDFromParkingSystem);
            // Overwrites the sent plate with the first plate from the fresh read, so the returned
            // object matches what the service holds.
            User.Plates[0] = existing.Plates.First();
            return User;
        }

        /// <summary>
        /// Reads one license by reference id and maps it to a Registration; throws generic
        /// exceptions for unreadable or invalid replies and the not-found code when no registration
        /// number is present.
        /// </summary>
        public async static Task<Registration> Get(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            // The id is interpolated straight into the JSON text, so an id containing quotes or
            // backslashes would produce invalid JSON.
            string PostData = $"{{\"reference_id\":\"{ID}\"}}";
            string resultStr = await CallWebService("view_license", ParkingConnectionSetting, PostData);
            Models.CityParkingResponse.Response result;
            try
            {
                result = JsonSerializer.Deserialize<Models.CityParkingResponse.Response>(resultStr);
            }
            catch (Exception ex)
            {
                throw new Exception(resultStr, ex);
            }

            if (result.data == null)
            {
                throw new Exception(resultStr);
            }

            // A response_key of "invalid_data_type" (any case) is treated as a generic failure
            // rather than as not-found.
            if (result.data.response_key?.ToLower() == "invalid_data_type")
            {
                throw new Exception(resultStr);
            }
            // A missing registration number is read as an absent license; Create relies on this to
            // surface the not-found code.
            if (result.data.basic_info.registration_no == null)
            {
                throw new ELDANORException(resultStr, ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
            }

            Registration user = new()
            {
                UserIDFromParkingSystem = ID,
                Name = result.data.basic_info.user_name,
                ValidFrom = result.data.basic_info.from_time,
                ValidTo = result.data.basic_info.to_time
            };
            // SLI_ID stays at its default unless id_number parses as an integer; for example "42"
            // gives 42 while "abc" or null leaves it unchanged.
            user.SLI_ID = int.TryParse(result.data.basic_info.id_number, out _) ? Convert.ToInt32(result.data.basic_info.id_number) : user.SLI_ID;
            user.ParkingAdminServers_ID = ParkingConnectionSetting.ID;
            user.Plates = new List<string>();
            try
            {
                user.Plates.Add(result.data.basic_info.registration_no);
            }
            catch (Exception)
            {
                // In test data registration_no can be null
            }

            return user;
        }

        /// <summary>
        /// Deactivates the license named by UserIDFromParkingSystem; completes quietly only when
        /// the service answers with response_key "success".
        /// </summary>
        public async static Task Delete(ParkingConnectionSettings ParkingConnectionSetting, Registration User)
        {
            Models.CityParkingUser deleteRequest = new()
            {
                reference_id = User.UserIDFromParkingSystem
            };

            string PostData = JsonSerializer.Serialize(deleteRequest);
            string resultStr = await CallWebService("deactivate_license", ParkingConnectionSetting, PostData);
            Models.CityParkingResponse.Response result;
            try
            {
                // {"error_title":"Validation Error","error_status":"Validation_error","error_message":"reference id not found"}
                JsonObject node = JsonNode.Parse(resultStr).AsObject();
                // error_status is checked on the raw JSON before typed deserialization because a
                // validation error reply has no data block to inspect; any validation_error, not
                // only the id-not-found case, becomes the not-found code.
                if (node.TryGetPropertyValue("error_status", out JsonNode statusNode))
                {
                    if (statusNode != null && statusNode.ToString().ToLower() == "validation_error")
                    {
                        throw new ELDANORException(resultStr, ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                    }
                }
                result = JsonSerializer.Deserialize<Models.CityParkingResponse.Response>(resultStr);
            }
            catch (ELDANORException)
            {
                // Rethrown unchanged so the general catch below does not wrap the not-found code
                // into a plain Exception; this clause must stay before the general one.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception(resultStr, ex);
            }
            // A reply without a data block after a successful parse is still a failure, reported
            // with the raw body.
            if (result.data == null)
            {
                throw new Exception(resultStr);
            }

            // Only response_key "success" (any case) counts as deactivated; every other key throws
            // with the raw reply.
            if (result.data.response_key.ToLower() != "success")
            {
                throw new Exception(resultStr);
            }
        }

        /// <summary>
        /// Collects every license in pages of 1000 using a 1-based result_start offset and maps
        /// each to a Registration tagged as CityParking; any error_status on any page aborts the
        /// whole listing without returning partial results.
        /// </summary>
        public async static Task<List<Registration>> GetRegistrations(ParkingConnectionSettings ParkingConnectionSetting)
        {
            List<Registration> Registrations = new();
            int start = 1;

            bool GetMoreData = true;
            while (GetMoreData)
            {
                // Example: 2340 licenses take three calls with result_start 1, 1001 and 2001, the
                // last returning 340 rows.
                string PostData = $"{{\"result_start\":{start}}}";
                string resultStr = await CallWebService("view_license_list", ParkingConnectionSetting, PostData);

                Models.CityParkingResponse.ListResponse result = JsonSerializer.Deserialize<Models.CityParkingResponse.ListResponse>(resultStr);

                // A non-null error_status means the page is an error reply, so the raw text is
                // thrown instead of being mapped.
                if (result.error_status != null)
                {
                    throw new Exception(resultStr);
                }

                foreach (Models.CityParkingResponse.Data res in result.data)
                {
                    // Unlike Get, a non-numeric id_number gives a null SLI_ID here, and a blank
                    // registration number gives an empty plate list instead of a null entry.
                    Registrations.Add(new Registration
                    {
                        UserIDFromParkingSystem = res.reference_id,
                        Name = res.basic_info.user_name,
                        SLI_ID = int.TryParse(res.basic_info.id_number, out _) ? Convert.ToInt32(res.basic_info.id_number) : null,
                        ValidFrom = res.basic_info.from_time,
                        ValidTo = res.basic_info.to_time,
                        Email = res.basic_info.email_address,
                        ParkingAdminServers_ID = ParkingConnectionSetting.ID,
                        SystemType = Common.Parking.CityParking,
                        Plates = String.IsNullOrWhiteSpace(res.basic_info.registration_no) ? new List<string>() : new List<string>(1) { res.basic_info.registration_no }
                    });
                }

                // A full page of 1000 always triggers another request, so a total that is an exact
                // multiple of 1000 costs one extra call that returns fewer rows, possibly none.
                if (result.data.Count < 1000)
                {
                    GetMoreData = false;
                }
                else
                {
                    start += 1000;
                }
            }

            return Registrations;
        }

        /// <summary>
        /// Calls the webservice for City Parking
        /// </summary>
        /// <param name="EndPoint">The endpoint to call</param>
        /// <param name="ParkingConnectionSetting">The parking service to connect to. Used to get the username and password used for authentification</param>
        /// <param name="PostData">The JSON string to send to the webservice.</param>
        /// <returns>Returns the result from the webservice.</returns>
        public async static Task<string> CallWebService(string EndPoint, ParkingConnectionSettings ParkingConnectionSetting, string PostData = "")
        {
            // Every CityParking endpoint is called with POST, including the read and list
            // operations.
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Post,
                RequestUri = new Uri(URL + EndPoint)
            };
            // Body and JSON content type are only attached when PostData is not blank; the default
            // empty string sends a POST without a body.
            if (!(String.IsNullOrWhiteSpace(PostData)))
            {
                request.Content = new StringContent(PostData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            // Basic authentication is built from CompanyKey and Password joined by a colon,
            // ASCII-encoded and Base64-encoded; Encoding.ASCII turns any non-ASCII character into
            // '?' before encoding.
            request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(String.Format("{0}:{1}", ParkingConnectionSetting.CompanyKey, ParkingConnectionSetting.Password))));
            // A new HttpClient is created for each call and not shared between requests.
            HttpClient httpClient = new();

            HttpResponseMessage response = null;
            string result = string.Empty;
            try
            {
                response = await httpClient.SendAsync(request);
                // The body is read before EnsureSuccessStatusCode so that error replies are still
                // available in result when the catch block runs.
                result = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();
                return result;
            }
            catch (HttpRequestException ex)
            {
                // The status is recovered from the exception text; a failure before any response
                // arrived leaves response null and normally gives a null status here.
                HttpStatusCode? statusCode = GetHttpStatusCodeFromErrorMessage(ex.Message);
                if (statusCode == HttpStatusCode.NotFound)
                {
                    // A 404 becomes the not-found code even when the body is empty, and it is
                    // checked before the null-response test below.
                    throw new ELDANORException(result, ex, ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                }

                // When no response content exists there is nothing useful to report, so the
                // original exception is rethrown with its stack intact.
                if (response?.Content == null)
                {
                    throw;
                }

                // A 400 becomes the call-failed code with the service's body as message.
                if (statusCode == HttpStatusCode.BadRequest)
                {
                    throw new ELDANORException(result, ELDANORExceptionCode.ExternalSystemCallFailed);
                }
                else
                {
                    // For any other status an empty body rethrows the original exception, while a
                    // non-empty body is wrapped so the service's explanation becomes the message.
                    if (result == "")
                    {
                        throw;
                    }
                    else
                    {
                        throw new Exception(result, ex);
                    }
                }
            }
        }
    }

    // https://qpark-aws-prod.atlassian.net/wiki/spaces/TD/pages/1209139213/API+Versions
    // https://qpark-aws-prod.atlassian.net/wiki/spaces/TD/pages/1227948545/V4
    public class QPark
    {
        /// <summary>
        /// Base address for the license endpoints and for the token endpoint used by
        /// GetAccessToken.
        /// </summary>
        public const string URL = "https://api.e-park.dk/";

        /// <summary>
        /// Bearer tokens cached per credential pair, shared by every call and thread in the
        /// process; GetAccessToken replaces entries and nothing in this class removes them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Models.QPark.Token> tokens = new();

        /// <summary>
        /// Settings with the same CompanyKey and Password share one cached token, whatever their
        /// other fields are.
        /// </summary>
        private static string TokenKey(ParkingConnectionSettings ParkingConnectionSetting)
        {
            return $"{ParkingConnectionSetting.CompanyKey}:{ParkingConnectionSetting.Password}";
        }

        /// <summary>
        /// Creates a license in the zone group named by ExternalParkingPlaceID for the first plate;
        /// the email is sent twice (email and registrationNote) and SLI_ID goes into shortNote,
        /// where Get and GetRegistrations parse it back.
        /// </summary>
        public async static Task<Registration> Create(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            string PostData = JsonSerializer.Serialize(new
            {
                periodBegin = User.ValidFrom,
                licensePlate = User.Plates[0],
                email = User.Email,
                shortNote = User.SLI_ID.ToString(),
                registrationNote = User.Email,
                selectedZoneGroup = User.ExternalParkingPlaceID
            });

            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Post,
                RequestUri = new Uri(URL + "parking/license"),
                Content = new StringContent(PostData)
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // The reply's plate, id and periodEnd overwrite the matching fields on the passed
            // Registration, which is then returned as the same instance.
            Models.QPark.User result = JsonSerializer.Deserialize<Models.QPark.User>(await CallWebservice(ParkingConnectionSetting, request));

            User.Plates[0] = result.licensePlate;
            User.UserIDFromParkingSystem = result.id.ToString();
            User.ValidTo = result.periodEnd;
            return User;
        }

        /// <summary>
        /// Changes only the plate of an existing license; the reply's id and periodEnd are copied
        /// back onto the passed Registration.
        /// </summary>
        public async static Task<Registration> Update(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            try
            {
                string PostData = JsonSerializer.Serialize(new
                {
                    newLicensePlate = User.Plates[0]
                });

                HttpRequestMessage request = new()
                {
                    Method = System.Net.Http.HttpMethod.Put,
                    RequestUri = new Uri(URL + $"parking/license/{User.UserIDFromParkingSystem}"),
                    Content = new StringContent(PostData)
                };
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                Models.QPark.User result = JsonSerializer.Deserialize<Models.QPark.User>(await CallWebservice(ParkingConnectionSetting, request));

                User.UserIDFromParkingSystem = result.id.ToString();
                User.ValidTo = result.periodEnd;
                return User;
            }
            catch (ELDANORException exEldanor)
            {
                // CallWebservice raises this code when a 400 reply carries the detail text it
                // matches for an unchanged plate, so resubmitting the current plate counts as
                // success and returns User untouched.
                if (exEldanor.ExceptionCode == ELDANORExceptionCode.ExternalSystemParkingLicenseAlreadyUsed)
                {
                    //same plate - dont update.
                    return User;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads one license by id; the reply fills validity dates, plates and SLI_ID, while Name
        /// and Email are left unset.
        /// </summary>
        public async static Task<Registration> Get(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Get,
                RequestUri = new Uri(URL + $"parking/license/{ID}")
            };

            Models.QPark.User result = JsonSerializer.Deserialize<Models.QPark.User>(await CallWebservice(ParkingConnectionSetting, request));
            Registration user = new()
            {
                UserIDFromParkingSystem = ID,
                ValidFrom = result.periodBegin,
                ValidTo = result.periodEnd
            };
            // shortNote holds SLI_ID as written by Create; a non-integer note leaves SLI_ID at its
            // default.
            user.SLI_ID = int.TryParse(result.shortNote, out _) ? Convert.ToInt32(result.shortNote) : user.SLI_ID;
            user.ParkingAdminServers_ID = ParkingConnectionSetting.ID;
            user.Plates = new List<string>();
            try
            {
                user.Plates.Add(result.licensePlate);
            }
            catch (Exception)
            {
                // In test data registration_no can be null
            }

            return user;
        }

        /// <summary>
        /// Ends a license by stopping it at the current local time through a PUT rather than
        /// deleting it; keepZone is sent as true with the stop request.
        /// </summary>
        public async static Task Delete(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Put,
                RequestUri = new Uri(URL + $"parking/license/stop/{ID}"),
                Content = new StringContent(JsonSerializer.Serialize(new { endDateOverride = DateTime.Now, keepZone = true }))
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            await CallWebservice(ParkingConnectionSetting, request);
        }


        /// <summary>
        /// Lists all licenses in one zone group, requesting up to 1,000,000 per page, and tags each
        /// result with the zone group and QPark system type.
        /// </summary>
        public async static Task<List<Registration>> GetRegistrations(ParkingConnectionSettings ParkingConnectionSetting, string ExternalParkingPlaceID)
        {
            List<Registration> Registrations = new();
            int start = 1;
            // With this page size the first reply holds every license unless the group reaches a
            // million entries, so the loop normally ends after one call.
            int pagesize = 1000000;

            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Get,
                RequestUri = new Uri(URL + $"parking/license?ZoneGroupIds={ExternalParkingPlaceID}&PageSize={pagesize}")
            };

            bool GetMoreData = true;
            while (GetMoreData)
            {
                // Each reply's content list is mapped in order and appended to the running result.
                Models.QPark.Licenses result = JsonSerializer.Deserialize<Models.QPark.Licenses>(await CallWebservice(ParkingConnectionSetting, request));

                foreach (Models.QPark.Content res in result.content)
                {
                    // shortNote is used twice here: as Name and, when it parses as an integer, as
                    // SLI_ID; otherwise SLI_ID is null.
                    Registrations.Add(new Registration
                    {
                        UserIDFromParkingSystem = res.id.ToString(),
                        Name = res.shortNote,
                        SLI_ID = int.TryParse(res.shortNote, out int idnumber) ? idnumber : null,
                        ValidFrom = res.periodBegin,
                        ValidTo = res.periodEnd,
                        Email = res.email,
                        ExternalParkingPlaceID = ExternalParkingPlaceID,
                        ParkingAdminServers_ID = ParkingConnectionSetting.ID,
                        SystemType = Common.Parking.QPark,
                        Plates = String.IsNullOrWhiteSpace(res.licensePlate) ? new List<string>() : new List<string>(1) { res.licensePlate }
                    });
                }

                if (result.content.Count < pagesize)
                {
                    GetMoreData = false;
                }
                else
                {
                    start += pagesize;
                }
            }

            return Registrations;
        }

        /// <summary>
        /// Obtains a bearer token with a password grant using CompanyKey and Password, then stores
        /// it in the shared cache under the key for these credentials.
        /// </summary>
        private async static Task GetAccessToken(ParkingConnectionSettings ParkingConnectionSetting)
        {
            // This local string hides the class constant, which is why the address below is built
            // from the qualified QPark.URL.
            string URL = "/connect/token";

            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Post,
                RequestUri = new Uri(QPark.URL + URL)
            };

            var formFields = new Dictionary<string, string>()
            {
                { "username", ParkingConnectionSetting.CompanyKey },
                { "password", ParkingConnectionSetting.Password },
                { "grant_type", "password" }
            };

            // The token endpoint takes form-encoded fields, unlike the JSON bodies used by the
            // license endpoints.
            request.Content = new FormUrlEncodedContent(formFields);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // Uses the overload without settings so fetching a token does not look up a token
            // again.
            Models.QPark.Token token = JsonSerializer.Deserialize<Models.QPark.Token>(await CallWebservice(request));

            // A missing reply or a blank access_token stops the call here, before anything is
            // written to the cache.
            if (token == null || String.IsNullOrWhiteSpace(token.access_token))
            {
                throw new ELDANORException("Could not get token");
            }
            // Indexer assignment replaces any older token stored under the same key.
            tokens[TokenKey(ParkingConnectionSetting)] = token;
        }

        private static void AddTokenToHeader(HttpRequestMessage Request, Models.QPark.Token token)
        {
            Request.Headers.Add("Authorization", $"Bearer {token.access_token}");
        }

        /// <summary>
        /// Adds a valid bearer token to the request and sends it; the token is refreshed when
        /// absent or expiring within one minute, e.g. Expires 12:00:30 with now 11:59:45 gives
        /// 12:00:45 ≥ 12:00:30 and forces a refresh.
        /// </summary>
        private async static Task<string> CallWebservice(ParkingConnectionSettings ParkingConnectionSetting, HttpRequestMessage Request, int TimeOutSecond = 60)
        {
            string key = TokenKey(ParkingConnectionSetting);
            // A missing key leaves accountToken null, which the test below treats as needing a
            // token; concurrent callers may each fetch one, and the last stored token stays in the
            // cache.
            tokens.TryGetValue(key, out Models.QPark.Token accountToken);
            if (accountToken == null || accountToken.Expires <= DateTime.Now.AddMinutes(1))
            {
                await GetAccessToken(ParkingConnectionSetting);
                // Read back from the cache because GetAccessToken stores the token there rather
                // than returning it.
                accountToken = tokens[key];
            }
            AddTokenToHeader(Request, accountToken);
            return await CallWebservice(Request, TimeOutSecond);
        }

        /// <summary>
        /// Sends a prepared request with the given timeout and JSON Accept header, returning the
        /// body on success and translating known 400 replies into ELDANORException codes.
        /// </summary>
        private async static Task<string> CallWebservice(HttpRequestMessage Request, int TimeOutSecond = 60)
        {
            HttpClient httpClient = new()
            {
                Timeout = TimeSpan.FromSeconds(TimeOutSecond)
            };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string resultStr = "";
            try
            {
                HttpResponseMessage result = await httpClient.SendAsync(Request);
                // Reading the body before EnsureSuccessStatusCode keeps the error text in
                // resultStr for the catch block.
                resultStr = await result.Content.ReadAsStringAsync();

                result.EnsureSuccessStatusCode();

                return resultStr;
            }
            catch (HttpRequestException ex)
            {
                HttpStatusCode? statusCode = GetHttpStatusCodeFromErrorMessage(ex.Message);
                // Only 400 replies whose body mentions validationErrors are parsed; their detail
                // text decides between not-found, already-used and invalid-plate codes, and any
                // other detail falls through to the generic handling below.
                if (statusCode == HttpStatusCode.BadRequest)
                {
                    //Look for specific errors
                    if (resultStr.ToLower().Contains("validationErrors".ToLower()))
                    {
                        //{"title":"Die eingegebenen Informationen sind ungültig.","status":400,"detail":"Ingen licens med det angivede id (3) for denne organisation blev fundet.","validationErrors":[]}
                        //{"title":"Die eingegebenen Informationen sind ungültig.","status":400,"detail":"Id skal være større end 0","validationErrors":[]}
                        Models.QPark.Error result = JsonSerializer.Deserialize<Models.QPark.Error>(resultStr);
                        // A reply that parses to null or lacks detail is not classified and drops
                        // to the generic wrap.
                        if (result != null && result.detail != null)
                        {
                            // Both matched detail texts map to not-found; matching ignores case on
                            // both sides.
                            if (result.detail.ToLower().Contains("Ingen licens med det angivede id".ToLower()) ||
                            result.detail.ToLower().Contains("Id skal være større end 0".ToLower()))
                            {
                                throw new ELDANORException(result.detail, ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                            }
                            else if (result.detail.ToLower().Contains("Kan ikke opdatere til identisk plate".ToLower()))
                            {
                                throw new ELDANORException(result.detail, ELDANORExceptionCode.ExternalSystemParkingLicenseAlreadyUsed);
                            }
                            else if (result.detail.ToLower().Contains("Invalid LicensePlate".ToLower()))
                            {
                                throw new ELDANORException(result.detail, ELDANORExceptionCode.LicensePlateNotValid);
                            }
                        }
                    }
                }

                // https://developers.qpark.dk/en/errors-and-exceptions
                if (!String.IsNullOrWhiteSpace(resultStr))
                {
                    // Non-empty error bodies are wrapped with the original message, the body and
                    // the request URL so the failing call can be identified.
                    throw new Exception($"Error{Environment.NewLine}{ex.Message}{Environment.NewLine}{resultStr}{Environment.NewLine}URL = {Request.RequestUri.AbsoluteUri}", ex);
                }
                else
                {
                    // An empty body leaves nothing to add, so the original exception is rethrown
                    // with its stack.
                    throw;
                }
            }
        }
    }

    public class Apcoa
    {
        /// <summary>
        /// Base address for the permit endpoints; authentication is an API key header added in
        /// CallWebservice.
        /// </summary>
        public const string URL = "https://api.hub.mobilparkering.dk/v1/StaffParking/";

        /// <summary>
        /// Creates an open-ended permit starting now in UTC and ending 9999-12-31;
        /// ExternalParkingPlaceID must be numeric text, since Convert.ToInt32 throws on other text
        /// and gives 0 for null.
        /// </summary>
        public async static Task<Registration> Create(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            // WhenWritingNull drops properties left null, so fields that are not set are omitted
            // from the body rather than sent as null.
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };

            string PostData = JsonSerializer.Serialize(new Permit()
            {
                vehicleRegistrations = new List<Vehicleregistration>(1)
                {
                    new Vehicleregistration()
                    {
                        // Only the first plate is sent, with an empty country code.
                        typedValue = User.Plates[0],
                        countryCode=""
                    }
                },
                name = User.Name,
                validFrom = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc),
                validTo = DateTime.SpecifyKind(new DateTime(9999, 12, 31), DateTimeKind.Utc),
                email = User.Email,
                additionalReference = User.SLI_ID.ToString(),
                groupId = Convert.ToInt32(User.ExternalParkingPlaceID)

            }, options);
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Post,
                RequestUri = new Uri("https://api.hub.mobilparkering.dk/v1/StaffParking/permits"),
                Content = new StringContent(PostData)
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // The reply's id becomes the external id, and the permit is later addressed by it in
            // Update, Get and Delete.
            Permit result = JsonSerializer.Deserialize<Permit>(await CallWebservice(ParkingConnectionSetting, request));
            User.UserIDFromParkingSystem = result.id.ToString();
            // Plates is replaced by a one-item list holding the first returned vehicle value;
            // First throws if the reply has no vehicle registrations.
            User.Plates = new List<string>(1) { result.vehicleRegistrations.First().typedValue };
            return User;
        }

        /// <summary>
        /// Sends the full permit again with PUT, which resets validFrom to the current UTC time and
        /// validTo to 9999-12-31 on every update; the reply body is not inspected.
        /// </summary>
        public async static Task Update(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };

            string PostData = JsonSerializer.Serialize(new Permit()
            {
                id = User.UserIDFromParkingSystem,
                vehicleRegistrations = new List<Vehicleregistration>(1)
                {
                    new Vehicleregistration()
                    {
                        typedValue = User.Plates[0],
                        countryCode=""
                    }
                },
                name = User.Name,
                validFrom = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc),
                validTo = DateTime.SpecifyKind(new DateTime(9999, 12, 31), DateTimeKind.Utc),
                email = User.Email,
                additionalReference = User.SLI_ID.ToString(),
                groupId = Convert.ToInt32(User.ExternalParkingPlaceID)

            }, options);
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Put,
                RequestUri = new Uri(URL + $"permits/{User.UserIDFromParkingSystem}"),
                Content = new StringContent(PostData)
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            await CallWebservice(ParkingConnectionSetting, request);
        }

        /// <summary>
        /// Reads one permit and maps it to a Registration tagged Apcoa; a non-numeric
        /// additionalReference gives SLI_ID 0 here.
        /// </summary>
        public async static Task<Registration> Get(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Get,
                RequestUri = new Uri(URL + $"permits/{ID}"),
            };

            Permit result = JsonSerializer.Deserialize<Permit>(await CallWebservice(ParkingConnectionSetting, request));
            return new Registration
            {
                Name = result.name,
                Email = result.email,
                SLI_ID = int.TryParse(result.additionalReference, out int SlI_ID) ? SlI_ID : 0,
                ValidFrom = DateTime.SpecifyKind(result.validFrom.Add(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)), DateTimeKind.Local),
                ValidTo = DateTime.SpecifyKind(result.validTo.Add(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)), DateTimeKind.Local),
                UserIDFromParkingSystem = result.id,
                Plates = result.vehicleRegistrations?.Select(x => x.typedValue).ToList() ?? new List<string>(),
                WhenCreated = result.createdDate,
                WhenUpdated = result.updatedDate,
                ExternalParkingPlaceID = result.groupId.ToString(),
                SystemType = Common.Parking.Apcoa,
                ParkingAdminServers_ID = ParkingConnectionSetting.ID
            };
        }

        /// <summary>
        /// Deletes with HTTP DELETE; a 404 reaches the caller as the not-found code through
        /// CallWebservice.
        /// </summary>
        public async static Task Delete(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Delete,
                RequestUri = new Uri(URL + $"permits/{ID}")
            };
            await CallWebservice(ParkingConnectionSetting, request);
        }


        /// <summary>
        /// Fetches permits page by page from page 0 until the collected count reaches the reply's
        /// total, then maps them all; unlike Get, a non-numeric additionalReference gives a null
        /// SLI_ID.
        /// </summary>
        public async static Task<List<Registration>> GetRegistrations(ParkingConnectionSettings ParkingConnectionSetting)
        {
            int page = 0;
            List<Permit> permitList = new List<Permit>();
            while (true)
            {
                HttpRequestMessage request = new()
                {
                    Method = System.Net.Http.HttpMethod.Get,
                    RequestUri = new Uri(URL + $"permits?page={page}")
                };


                Permits result = JsonSerializer.Deserialize<Permits>(await CallWebservice(ParkingConnectionSetting, request));
                permitList.AddRange(result.permits);
                //Hack/Workaround likkely because 'total' is not calculated correctly on the server
                if (permitList.Count >= result.total)
                {
                    break;
                }
                page += 1;
            }
            List<Registration> Registrations = new();

            foreach (Permit res in permitList)
            {
                // Dates get the same current-offset conversion to local time as in Get.
                Registrations.Add(new Registration
                {
                    Name = res.name,
                    Email = res.email,
                    SLI_ID = int.TryParse(res.additionalReference, out int id) ? id : null,
                    ValidFrom = DateTime.SpecifyKind(res.validFrom.Add(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)), DateTimeKind.Local),
                    ValidTo = DateTime.SpecifyKind(res.validTo.Add(TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow)), DateTimeKind.Local),
                    UserIDFromParkingSystem = res.id,
                    Plates = res.vehicleRegistrations?.Select(x => x.typedValue).ToList() ?? new List<string>(),
                    WhenCreated = res.createdDate,
                    WhenUpdated = res.updatedDate,
                    ExternalParkingPlaceID = res.groupId.ToString(),
                    SystemType = Common.Parking.Apcoa,
                    ParkingAdminServers_ID = ParkingConnectionSetting.ID
                });
            }

            return Registrations;
        }

        /// <summary>
        /// Adds the API key taken from Password (CompanyKey is not used here), sends the request
        /// and maps 404, duplicate-email 400 and unparseable 400 replies to specific exceptions.
        /// </summary>
        public async static Task<string> CallWebservice(ParkingConnectionSettings ParkingConnectionSetting, HttpRequestMessage Request, int TimeOutSecond = 60)
        {

            // The header is added to the request itself, so each request object is meant for one
            // call of this method.
            Request.Headers.Add("x-api-key", ParkingConnectionSetting.Password);
            HttpClient httpClient = new()
            {
                Timeout = TimeSpan.FromSeconds(TimeOutSecond)
            };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string resultStr = "";
            try
            {
                HttpResponseMessage result = await httpClient.SendAsync(Request);
                // Reading the body before the status check keeps it available to the catch block.
                resultStr = await result.Content.ReadAsStringAsync();

                result.EnsureSuccessStatusCode();

                return resultStr;
            }
            catch (HttpRequestException ex)
            {
                HttpStatusCode? statusCode = GetHttpStatusCodeFromErrorMessage(ex.Message);
                // 404 becomes the not-found code regardless of the body.
                if (statusCode == HttpStatusCode.NotFound)
                {
                    throw new ELDANORException(resultStr, ex, ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                }
                if (statusCode == HttpStatusCode.BadRequest)
                {

                    // This reply is mapped to a dedicated code with a note prepended saying the
                    // service must allow duplicate emails.
                    if (resultStr.ToLower().Contains("Already an active permit on email".ToLower()))
                    {
                        //Must be turned on on the api as well
                        //https://stackoverflow.com/questions/61699482/multiple-staff-permits-with-the-same-email
                        throw new ELDANORException("Make sure Apcoa turns of the feature to allow multiple email addresses of the same value\r\n" + resultStr, ex, ELDANORExceptionCode.ApcoaDublicatePlateNumberOrEMailAdressess);
                    }

                    // The parsed ErrorResponse is discarded; the call only tests whether the body
                    // is JSON of that shape, and a body that fails to parse is thrown with just
                    // its text.
                    try
                    {
                        JsonSerializer.Deserialize<ErrorResponse>(resultStr);
                    }
                    catch (JsonException)
                    {
                        // https://docs.microsoft.com/en-us/dotnet/standard/serialization/system-text-json-migrate-from-newtonsoft-how-to#behavior-differences
                        // System.Text.Json will throw a JsonException instead of JsonSerializationException.However, JsonException does not derive from JsonSerializationException.
                        throw new Exception(resultStr, ex);
                    }
                }

                if (!String.IsNullOrWhiteSpace(resultStr))
                {
                    // Parseable error bodies are wrapped with message, body, URL and the posted
                    // content, read synchronously through Result; for requests without content the
                    // PostData part is empty.
                    throw new Exception($"Error\r\n{ex.Message}\r\n{resultStr}\r\nURL = {Request.RequestUri.AbsoluteUri}\r\nPostData =\r\n{Request.Content?.ReadAsStringAsync().Result}", ex);
                }
                else
                {
                    throw;
                }
            }
        }
    }

    //https://parkcareservices.parkzone.dk/ServiceV01.asmx
    public class ParkZone
    {
        /// <summary>
        /// SOAP endpoint used by every client created in Init.
        /// </summary>
        public const string URL = "https://parkcareservices01.parkzone.dk/ServiceV01.asmx";

        /// <summary>
        /// Builds a new SOAP client per operation using HTTPS transport security with no client
        /// credential, then hands its endpoint to EndPoints.UpdateEndPointSettings with the value
        /// 10 before returning it.
        /// </summary>
        private static WebServiceSoapClient Init()
        {
            WebServiceSoapClient _WebServiceSoapClient = new(new BasicHttpsBinding() { Security = { Mode = BasicHttpsSecurityMode.Transport, Transport = { ClientCredentialType = HttpClientCredentialType.None } } }
                                                        , new EndpointAddress(new Uri(URL)));
            ELDANOR.API.EndPoints.UpdateEndPointSettings(_WebServiceSoapClient.Endpoint, 10);
            return _WebServiceSoapClient;
        }

        /// <summary>
        /// Translates the service's numeric error code into exceptions: 0 returns normally, 70
        /// gives already-used, 80 not-found and 1000 invalid plate, each with the permit ID
        /// appended, and any other code gives call-failed with the text only.
        /// </summary>
        private static void CheckResult(int ErrorCode, string ErrorText, int? ParkingPermitID)
        {
            switch (ErrorCode)
            {
                case 70:
                    throw new ELDANORException($"{ErrorText} - with external ID = {ParkingPermitID}", ELDANORExceptionCode.ExternalSystemParkingLicenseAlreadyUsed);
                case 80:
                    throw new ELDANORException($"{ErrorText} - with external ID = {ParkingPermitID}", ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                case 1000:
                    throw new ELDANORException($"{ErrorText} - with external ID = {ParkingPermitID}", ELDANORExceptionCode.LicensePlateNotValid);
                default:
                    throw new ELDANORException(ErrorText, ELDANORExceptionCode.ExternalSystemCallFailed);
                // Case order in a C# switch does not affect matching, so 0 still returns normally
                // even though it follows default.
                case 0:
                    break;
            }
        }

        /// <summary>
        /// Creates a permit with no end (DateTime.MaxValue) in the permission group given by
        /// ExternalParkingPlaceID; the Password is passed as the first argument of every SOAP call,
        /// and SLI_ID is sent as both UserID and Note1.
        /// </summary>
        public async static Task<Registration> Create(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            WebServiceSoapClient client = Init();

            CreateParkingPermit NewCreateParkingPermit = new()
            {
                EndDate = DateTime.MaxValue,
                PermissionGroup = Convert.ToInt32(User.ExternalParkingPlaceID),
                RegNo = User.Plates[0],
                UserID = User.SLI_ID.ToString(),
                Note1 = User.SLI_ID.ToString()
            };

            CreatePermitResponse result = await client.CreatePermitAsync(ParkingConnectionSetting.Password, NewCreateParkingPermit);

            // Checked before reading the permit so an error reply surfaces as its mapped
            // exception; the null-conditional access only protects the ID passed for the message.
            CheckResult(result.Body.CreatePermitResult.ErrorCode, result.Body.CreatePermitResult.ErrorText, result.Body.CreatePermitResult?.ParkingPermit?.ID);

            // Returns a new Registration instead of changing User; dates, external id and plate
            // come from the service while the local ids are copied from User.
            return new Registration
            {
                Name = User.Name,
                Email = User.Email,
                SLI_ID = User.SLI_ID,
                ValidFrom = Convert.ToDateTime(result.Body.CreatePermitResult.ParkingPermit.StartDate),
                ValidTo = Convert.ToDateTime(result.Body.CreatePermitResult.ParkingPermit.EndDate),
                UserIDFromParkingSystem = result.Body.CreatePermitResult.ParkingPermit.ID.ToString(),
                Plates = new List<string>(1) { result.Body.CreatePermitResult.ParkingPermit.RegNo },
                ParkingPlaces_ID = User.ParkingPlaces_ID,
                Parking_Users_ID = User.Parking_Users_ID,
                SystemType = Common.Parking.ParkZone
            };
        }

        /// <summary>
        /// Replaces plate, user id and note on an existing permit and sets its end date to
        /// DateTime.MaxValue; UserIDFromParkingSystem must be numeric text.
        /// </summary>
        public async static Task Update(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            WebServiceSoapClient client = Init();

            UpdateParkingPermit NewUpdateParkingPermit = new()
            {
                NewEndDate = DateTime.MaxValue,
                ID = Convert.ToInt32(User.UserIDFromParkingSystem),
                NewRegNo = User.Plates[0],
                NewUserID = User.SLI_ID.ToString(),
                NewNote1 = User.SLI_ID.ToString()
            };

            UpdatePermitResponse result = await client.UpdatePermitAsync(ParkingConnectionSetting.Password, NewUpdateParkingPermit);
            try
            {
                CheckResult(result.Body.UpdatePermitResult.ErrorCode, result.Body.UpdatePermitResult.ErrorText, NewUpdateParkingPermit.ID);
            }
            catch (ELDANORException ex)
            {
                // Invalid-plate and not-found replies are both surfaced as not-found; since
                // CheckResult already appended the ID, the message ends up containing it twice,
                // e.g. "text - with external ID = 5 - with external ID = 5".
                if (ex.ExceptionCode == ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound || ex.ExceptionCode == ELDANORExceptionCode.LicensePlateNotValid)
                {
                    throw new ELDANORException($"{ex.Message} - with external ID = {NewUpdateParkingPermit.ID}", ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Ends a permit by moving its end date to five seconds from now instead of deleting it.
        /// </summary>
        public async static Task Delete(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            WebServiceSoapClient client = Init();

            UpdateParkingPermit NewUpdateParkingPermit = new()
            {
                NewEndDate = DateTime.Now.AddSeconds(5),
                ID = Convert.ToInt32(ID)
            };

            UpdatePermitResponse result = await client.UpdatePermitAsync(ParkingConnectionSetting.Password, NewUpdateParkingPermit);
            try
            {
                CheckResult(result.Body.UpdatePermitResult.ErrorCode, result.Body.UpdatePermitResult.ErrorText, NewUpdateParkingPermit.ID);
            }
            catch (ELDANORException ex)
            {
                // A not-found or invalid-plate reply is treated as already removed, so deleting a
                // missing permit returns normally.
                if (ex.ExceptionCode == ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound || ex.ExceptionCode == ELDANORExceptionCode.LicensePlateNotValid)
                {
                    return;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads every permit of one permission group in a single SOAP call; a non-numeric UserID
        /// gives SLI_ID 0, and each result carries exactly one plate.
        /// </summary>
        public async static Task<List<Registration>> GetRegistrations(ParkingConnectionSettings ParkingConnectionSetting, string ExternalParkingPlaceID)
        {
            WebServiceSoapClient client = Init();

            ReadPermitsForPermissionGroupResponse result = await client.ReadPermitsForPermissionGroupAsync(ParkingConnectionSetting.Password, Convert.ToInt32(ExternalParkingPlaceID));
            List<Registration> Registrations = new();
            foreach (ParkingPermit res in result.Body.ReadPermitsForPermissionGroupResult.ParkingPermits)
            {
                Registrations.Add(new Registration
                {
                    SLI_ID = int.TryParse(res.UserID, out int id) ? id : 0,
                    ValidFrom = Convert.ToDateTime(res.StartDate),
                    ValidTo = Convert.ToDateTime(res.EndDate),
                    UserIDFromParkingSystem = res.ID.ToString(),
                    Plates = new List<string>(1) { res.RegNo },
                    ExternalParkingPlaceID = ExternalParkingPlaceID,
                    SystemType = Common.Parking.ParkZone,
                    ParkingAdminServers_ID = ParkingConnectionSetting.ID
                });
            }

            return Registrations;
        }
    }

    // https://copark-admin.dk/documentation
    public class COPARK
    {
        /// <summary>
        /// Base address for the registration endpoints; authentication is the x-api-key header
        /// added in CallWebservice.
        /// </summary>
        public const string URL = "https://copark-admin.dk/api/parking/";

        /// <summary>
        /// Registers the first plate from User.ValidFrom until 9999-12-31 UTC; the returned
        /// ValidFrom and ValidTo are the values sent, not ones read from the reply.
        /// </summary>
        public async static Task<Registration> Create(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            Models.COPARK.Permit NewUser = new()
            {
                plate_number = User.Plates[0],
                valid_from = User.ValidFrom,
                valid_to = new DateTime(9999, 12, 31, 0, 0, 0, DateTimeKind.Utc),
                email = User.Email,
                external_id = User.SLI_ID.ToString()
            };

            // WhenWritingNull leaves unset properties out of the body instead of sending null.
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
            string PostData = JsonSerializer.Serialize(NewUser, options);
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Post,
                RequestUri = new Uri(COPARK.URL + "register"),
                Content = new StringContent(PostData)
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // Only registration_id and plate_number are taken from the reply.
            Models.COPARK.Permit permit = JsonSerializer.Deserialize<Models.COPARK.Permit>(await CallWebservice(ParkingConnectionSetting, request));

            return new Registration
            {
                Name = User.Name,
                Email = User.Email,
                SLI_ID = User.SLI_ID,
                ValidFrom = NewUser.valid_from,
                ValidTo = NewUser.valid_to,
                UserIDFromParkingSystem = permit.registration_id,
                Plates = new List<string>(1) { permit.plate_number },
                ParkingPlaces_ID = User.ParkingPlaces_ID,
                Parking_Users_ID = User.Parking_Users_ID,
                SystemType = Common.Parking.COPARK
            };
        }
        /// <summary>
        /// Sends the full permit with PUT; requires UserIDFromParkingSystem and throws
        /// ArgumentNullException naming it when it is null.
        /// </summary>
        public async static Task Update(Registration User, ParkingConnectionSettings ParkingConnectionSetting)
        {
            if (User.UserIDFromParkingSystem == null)
            {
                throw new ArgumentNullException(nameof(User.UserIDFromParkingSystem));
            }
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                WriteIndented = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
            string PostData = JsonSerializer.Serialize(new Models.COPARK.Permit()
            {
                plate_number = User.Plates[0],
                valid_from = User.ValidFrom,
                valid_to = new DateTime(9999, 12, 31, 0, 0, 0, DateTimeKind.Utc),
                email = User.Email,
                external_id = User.SLI_ID.ToString()
            }, options);
            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Put,
                RequestUri = new Uri(COPARK.URL + $"register/{User.UserIDFromParkingSystem}"),
                Content = new StringContent(PostData)
            };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            string resultStr = await CallWebservice(ParkingConnectionSetting, request);

            Models.COPARK.ResponseMessage response = JsonSerializer.Deserialize<Models.COPARK.ResponseMessage>(resultStr);
            // The reply must report both success and updated, otherwise the raw text is thrown as
            // call-failed.
            if (response.success == false || response.updated == false)
            {
                throw new ELDANORException(resultStr, ELDANORExceptionCode.ExternalSystemCallFailed);
            }
        }
        /// <summary>
        /// Reads one registration by id; the reply wraps it in a registration object, and a
        /// non-numeric external_id gives SLI_ID 0.
        /// </summary>
        public async static Task<Registration> Get(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            if (ID == null)
            {
                throw new ArgumentNullException(nameof(ID));
            }

            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Get,
                RequestUri = new Uri(COPARK.URL + $"register/{ID}")
            };

            Models.COPARK.GetResponse permit = JsonSerializer.Deserialize<Models.COPARK.GetResponse>(await CallWebservice(ParkingConnectionSetting, request));

            return new Registration
            {
                Email = permit.registration.email,
                SLI_ID = int.TryParse(permit.registration.external_id, out int id) ? id : 0,
                ValidFrom = permit.registration.valid_from,
                ValidTo = permit.registration.valid_to,
                UserIDFromParkingSystem = permit.registration.registration_id,
                Plates = new List<string>(1) { permit.registration.plate_number },
                SystemType = Common.Parking.COPARK,
                ParkingAdminServers_ID = ParkingConnectionSetting.ID
            };
        }
        /// <summary>
        /// Deletes a registration by id; the reply's success flag decides whether the call counts
        /// as done.
        /// </summary>
        public async static Task Delete(ParkingConnectionSettings ParkingConnectionSetting, string ID)
        {
            if (ID == null)
            {
                throw new ArgumentNullException(nameof(ID));
            }

            HttpRequestMessage request = new()
            {
                Method = System.Net.Http.HttpMethod.Delete,
                RequestUri = new Uri(COPARK.URL + $"register/{ID}")
            };

            string result = await CallWebservice(ParkingConnectionSetting, request);
            Models.COPARK.ResponseMessage permit = JsonSerializer.Deserialize<Models.COPARK.ResponseMessage>(result);
            if (permit.success == false)
            {
                throw new ELDANORException(result, ELDANORExceptionCode.ExternalSystemCallFailed);
            }
        }

        /// <summary>
        /// Pages through active registrations with limit and offset, then maps them all;
        /// non-numeric external ids give SLI_ID 0.
        /// </summary>
        public static async Task<List<Registration>> GetRegistrations(ParkingConnectionSettings ParkingConnectionSetting)
        {
            // https://copark-admin.dk/documentation#registrations
            int page = 0;
            // Example: a total of 1200 takes three calls with offsets 0, 500 and 1000; after the
            // third the count equals the total and the loop stops.
            int limit = 500;
            List<Models.COPARK.Permit> permitList = new();
            Models.COPARK.Permits result;
            do
            {
                HttpRequestMessage request = new()
                {
                    Method = System.Net.Http.HttpMethod.Get,
                    RequestUri = new Uri(URL + $"registrations?status=active&limit={limit}&offset={page * limit}")
                };
                // Each page's registrations are appended and page advances before the loop
                // condition reads meta.total.
                result = JsonSerializer.Deserialize<Models.COPARK.Permits>(await CallWebservice(ParkingConnectionSetting, request));
                permitList.AddRange(result.registrations);
                page++;
            }
            while (result.meta.total != permitList.Count && result.meta.total > (page * limit));

            List<Registration> Registrations = new();

            foreach (Models.COPARK.Permit res in permitList)
            {
                Registrations.Add(new Registration
                {
                    Email = res.email,
                    SLI_ID = int.TryParse(res.external_id, out int id) ? id : 0,
                    ValidFrom = res.valid_from,
                    ValidTo = res.valid_to,
                    UserIDFromParkingSystem = res.registration_id,
                    Plates = new List<string>(1) { res.plate_number },
                    SystemType = Common.Parking.COPARK,
                    ParkingAdminServers_ID = ParkingConnectionSetting.ID
                });
            }
            return Registrations;
        }


        /// <summary>
        /// Adds the API key taken from Password, sends the request, and maps 404 and invalid-plate
        /// 400 replies to ELDANORException codes before wrapping other error bodies.
        /// </summary>
        private async static Task<string> CallWebservice(ParkingConnectionSettings ParkingConnectionSetting, HttpRequestMessage Request, int TimeOutSecond = 60)
        {
            Request.Headers.Add("x-api-key", ParkingConnectionSetting.Password);
            HttpClient httpClient = new()
            {
                Timeout = TimeSpan.FromSeconds(TimeOutSecond)
            };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            string resultStr = "";
            try
            {
                HttpResponseMessage result = await httpClient.SendAsync(Request);
                // The body is read before the status check so error replies can be parsed in the
                // catch block.
                resultStr = await result.Content.ReadAsStringAsync();

                result.EnsureSuccessStatusCode();

                return resultStr;
            }
            catch (HttpRequestException ex)
            {
                HttpStatusCode? statusCode = GetHttpStatusCodeFromErrorMessage(ex.Message);
                if (statusCode == HttpStatusCode.NotFound)
                {
                    // 404 becomes the not-found code regardless of body content.
                    throw new ELDANORException(resultStr, ex, ELDANORExceptionCode.ExternalSystemParkingLicenseNotFound);
                }
                if (statusCode == HttpStatusCode.BadRequest)
                {

                    Models.COPARK.ResponseMessage response = JsonSerializer.Deserialize<Models.COPARK.ResponseMessage>(resultStr);
                    // Only an error text containing "Invalid plate_number" (any case) gets the
                    // invalid-plate code; other 400 replies fall through to the generic wrap
                    // below.
                    if (response.error.ToLower().Contains("Invalid plate_number".ToLower()))
                    {
                        throw new ELDANORException(response.error, ELDANORExceptionCode.LicensePlateNotValid);
                    }
                }

                if (!String.IsNullOrWhiteSpace(resultStr))
                {
                    // Non-empty bodies are wrapped with the original message, the body and the
                    // URL; an empty body rethrows the original exception.
                    throw new Exception($"Error{Environment.NewLine}{ex.Message}{Environment.NewLine}{resultStr}{Environment.NewLine}URL = {Request.RequestUri.AbsoluteUri}", ex);
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
