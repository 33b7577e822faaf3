/*
 * Tracks whether the login token has expired and remembers a return URL. HandleExpiredTokenAsync
 * acts at most once until ResetSessionAsync clears the flag: it removes the stored token from
 * local storage and then awaits the OnSessionExpired handlers. The return URL is a plain field
 * that callers set and read.
 */
using AttendanceStatistics.Web.Resources;
using Blazored.LocalStorage;
using Microsoft.Extensions.Localization;

namespace AttendanceStatistics.Web.Managers
{
    public class SessionManager
    {
        private readonly ILocalStorageService _localStorage;
        private readonly IStringLocalizer<SharedResources> _localizer;
    
        private bool _isSessionExpired = false;
        private string _returnUrl;
        public event Func<Task> OnSessionExpired;

        public SessionManager(ILocalStorageService _localStorage,
                              IStringLocalizer<SharedResources> _localizer)
        {
            this._localStorage = _localStorage;
            this._localizer = _localizer;
        }
        public async Task HandleExpiredTokenAsync()
        {
            // The flag is set before any await, so a second call arriving during the storage
            // removal returns at once instead of raising the event twice.
            if (_isSessionExpired) return;
            _isSessionExpired = true;
            
            await _localStorage.RemoveItemAsync("eldanor-attendance-token");
             
            if (OnSessionExpired != null)
            {
                // Invoking a multicast Func<Task> awaits only the task returned by the last
                // subscriber.
                await OnSessionExpired.Invoke();
            }
        }

        public void SetReturnUrl(string url)
        {
            _returnUrl = url;
        }

        public string GetReturnUrl()
        {
            return _returnUrl;
        }

        public virtual bool IsSessionExpired()
        {
            return _isSessionExpired;
        }

        public async Task ResetSessionAsync()
        {
            // Clears both the expiry flag and the return URL, so the next expiry is handled again.
            _isSessionExpired = false;
            _returnUrl = null;
            await Task.CompletedTask;
        }

        private string SanitizeUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return "unknown";

            try
            {
                var uri = new Uri(url);
                return uri.Scheme + "://" + uri.Host + uri.AbsolutePath;
            }
            catch
            {
                return "invalid-url";
            }
        }
    }
}
