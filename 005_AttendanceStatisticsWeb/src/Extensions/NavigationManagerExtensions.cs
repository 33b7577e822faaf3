using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Extensions
{
    public static class NavigationManagerExtensions
    {
        /// <summary>
        /// NavigateTo failures from interrupted navigation, a disposed manager or an invalid state
        /// end silently. The caller is not told whether navigation happened.
        /// </summary>
        public static void SafeNavigateTo(this NavigationManager navigation, string uri, bool forceLoad = false, bool replace = false)
        {
            try
            {
                navigation.NavigateTo(uri, forceLoad, replace);
            }
            catch (NavigationException)
            {
                // Navigation was interrupted, safe to ignore
            }
            catch (ObjectDisposedException)
            {
                // NavigationManager was disposed, safe to ignore
            }
            catch (InvalidOperationException)
            {
                // Invalid navigation state, safe to ignore
            }
        }
    }
}
