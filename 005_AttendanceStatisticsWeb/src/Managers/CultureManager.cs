/*
 * Resolves the UI culture from the browser through the JavaScript functions blazorCulture.get and
 * blazorCulture.set, falling back to da-DK, and applies it as the default culture for new threads.
 * InitializeAsync reads the culture and applies it. SetCultureAsync writes the chosen name to
 * local storage and to the browser, applies it, and then raises OnCultureChange so subscribers can
 * re-render.
 */
using Blazored.LocalStorage;
using Microsoft.JSInterop;
using System.Globalization;

namespace AttendanceStatistics.Web.Managers
{
    public class CultureManager
    {
        private readonly ILocalStorageService _localStorage;
        private readonly IJSRuntime _jsRuntime;

        /// <summary>
        /// Raised only by SetCultureAsync, and only after the new culture has been applied.
        /// </summary>
        public event Action? OnCultureChange;

        public CultureManager(ILocalStorageService localStorage, IJSRuntime jsRuntime)
        {
            _localStorage = localStorage;
            _jsRuntime = jsRuntime;
        }
        public async Task InitializeAsync()
        {
            var culture = await GetCurrentCultureAsync();
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
        public async Task<CultureInfo> GetCurrentCultureAsync()
        {
            try
            {
                // The empty catch swallows a failing JS call and also an unknown culture name
                // rejected by the CultureInfo constructor, so either case leads to the default
                // below.
                var currentCulture = await _jsRuntime.InvokeAsync<string>("blazorCulture.get");
                if (!string.IsNullOrWhiteSpace(currentCulture))
                    return new CultureInfo(currentCulture);
            }
            catch { }

            var defaultCulture = "da-DK";
            try
            {
                // Writes the default back to the browser so later reads find it; a JSException
                // here is ignored and the default is still returned.
                await _jsRuntime.InvokeVoidAsync("blazorCulture.set", defaultCulture);
            }
            catch (JSException) { }
            return new CultureInfo(defaultCulture);
        }

        public async Task SetCultureAsync(string cultureName)
        {
            await _localStorage.SetItemAsync("culture", cultureName);

            try
            {
                await _jsRuntime.InvokeVoidAsync("blazorCulture.set", cultureName);
            }
            catch (JSException)
            {
            }

            // An invalid cultureName throws here, after the storage and JS writes have already
            // happened, and the event below is then not raised.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(cultureName);
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(cultureName);

            OnCultureChange?.Invoke();
        }
    }
}
