/*
 * Shows success, error and info messages through a TelerikNotification assigned from outside, with
 * fixed theme colors and close delays in milliseconds (6 s, or 10 s for errors). Until
 * NotificationComponent is set, nothing is shown, but errors are still written to standard error.
 */
using System;
using Telerik.Blazor.Components;

namespace ConsentModule.Managers
{
    // Shows the pages' messages in the TelerikNotification that App.razor hands over.
    public class NotificationManager
    {
        public TelerikNotification NotificationComponent { get; set; }

        public virtual void ShowSuccessNotification(string text)
        {
            NotificationComponent?.Show(new NotificationModel { Text = text, ThemeColor = "success", CloseAfter = 6000 });
        }

        public virtual void ShowErrorNotification(string text)
        {
            NotificationComponent?.Show(new NotificationModel { Text = text, ThemeColor = "error", CloseAfter = 10000 });
            Console.Error.WriteLine(text);
        }

        public virtual void ShowInfoNotification(string text)
        {
            NotificationComponent?.Show(new NotificationModel { Text = text, ThemeColor = "info", CloseAfter = 6000 });
        }
    }
}
