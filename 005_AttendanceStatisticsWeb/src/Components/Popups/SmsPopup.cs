/*
 * Renders a modal Telerik window in which the user writes one message to the current student and
 * sends it by SMS, email or both through the absence API. Templates are fetched once, on the first
 * parameter update while the popup is visible, and a local "custom text" entry is appended to
 * them. Picking a template fills the message and confidential flag, while typed text is filtered
 * and capped before it is stored. Below the text, a live counter shows remaining characters, SMS
 * part count and encoding, derived from two static character sets. Sending validates the inputs,
 * calls the API, and then closes the popup, which resets every input field but keeps the cached
 * template list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using System.Linq.Expressions;
using System.Text;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;

namespace AttendanceStatistics.Web.Components.Popups
{
    /// <summary>
    /// Popup for sending SMS messages to students or parents.
    /// Supports SMS templates, character counting, and UCS2 character detection.
    /// </summary>
    public class SmsPopup : ComponentBase
    {
        #region Parameters

        /// <summary>
        /// Two-way bindable visibility; when false, nothing at all is rendered.
        /// </summary>
        [Parameter] public bool IsVisible { get; set; }
        [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
        /// <summary>
        /// Must be non-null whenever IsVisible is true, because the window title and the send call
        /// dereference it with the null-forgiving operator.
        /// </summary>
        [Parameter] public Student? Student { get; set; }
        /// <summary>
        /// When false and SMS is selected, characters outside both GSM sets are stripped from typed
        /// text.
        /// </summary>
        [Parameter] public bool AllowUCS2 { get; set; }

        [Inject] private TranslationService Localizer { get; set; } = default!;
        [Inject] private NotificationManager Notify { get; set; } = default!;
        [Inject] private AbsenceApiService Api { get; set; } = default!;

        private ELDANOR.Data.Models.Absence.SMSTemplate? _selectedTemplate;
        private List<ELDANOR.Data.Models.Absence.SMSTemplate> _templates = new();
        /// <summary>
        /// Binding target for the dropdown. A non-null value overwrites the message text and
        /// confidential flag, whereas null leaves them untouched, which is why ClosePopup clears
        /// _messageText separately. Template text is assigned here directly, so it does not pass
        /// through the filtering and 800-character cap in OnMessageTextChanged.
        /// </summary>
        private ELDANOR.Data.Models.Absence.SMSTemplate? _selectedTemplateValue
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                if (value != null)
                {
                    _messageText = value.TemplateText;
                    _confidential = value.Confidential;
                }
            }
        }
        private string? _messageText;
        /// <summary>
        /// SMS is preselected and ClosePopup restores this default.
        /// </summary>
        private bool _sendSms = true;
        private bool _sendEmail = false;
        private string? _emailSubject;
        private bool _confidential = false;
        private bool _allowReply = false;

        /// <summary>
        /// Limit on the UTF-16 length of the stored text. The counter subtracts the weighted count
        /// from it, so extension or UCS-2 characters can push "remaining" below zero, for example
        /// 800 chars including one extension character give -1.
        /// </summary>
        private const int MaxCharacters = 800;
        /// <summary>
        /// Passed to the subject text box as its MaxLength.
        /// </summary>
        private const int EmailSubjectMaxLength = 200;

        // 7-bit GSM character set
        private static readonly HashSet<char> SevenBitChars = new HashSet<char>("@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæß É!\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà");
        /// <summary>
        /// Each character in this set counts as two units but keeps the 7-bit encoding, and
        /// RemoveUCS2Characters keeps it.
        /// </summary>
        private static readonly HashSet<char> ExtensionChars = new HashSet<char>("\f^{}\\[~]|€");

        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers throughout are fixed literals so Blazor's diff can match elements
        /// between renders even when the email-subject or counter blocks appear or disappear.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning early means the Telerik window is only present in the tree while visible,
            // and it is removed entirely on close.
            if (!IsVisible)
            {
                return;
            }

            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Visible", IsVisible);
            builder.AddAttribute(2, "Modal", true);
            builder.AddAttribute(3, "Width", "600px");
            builder.AddAttribute(4, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddContent(0, Localizer["SendMessageTo", [Student!.DisplayName]]);
            }));
            builder.AddAttribute(5, "WindowContent", (RenderFragment)BuildWindowContent);
            builder.AddAttribute(6, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(0);
                actions.AddAttribute(1, "Name", "Close");
                // The window's own close button uses the same reset path as a successful send.
                actions.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildWindowContent(RenderTreeBuilder content)
        {
            content.OpenElement(0, "div");
            content.AddAttribute(1, "class", "popup-content");

            // Template selection
            content.OpenElement(2, "div");
            content.AddAttribute(3, "class", "form-group");
            content.OpenElement(4, "label");
            content.AddContent(5, Localizer["Template"]);
            content.AddContent(6, ":");
            content.CloseElement();
            content.OpenComponent<TelerikDropDownList<ELDANOR.Data.Models.Absence.SMSTemplate, ELDANOR.Data.Models.Absence.SMSTemplate>>(7);
            content.AddAttribute(8, "Data", (IEnumerable<ELDANOR.Data.Models.Absence.SMSTemplate>)_templates);
            content.AddAttribute(9, "TextField", "Description");
            content.AddAttribute(10, "DefaultText", (string)Localizer["SelectTemplate"]);
            content.AddAttribute(11, "Width", "100%");
            content.AddAttribute(12, "Value", _selectedTemplateValue);
            // Assigning through the property, not the field, is what copies the template text into
            // the message.
            content.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<ELDANOR.Data.Models.Absence.SMSTemplate>(this, value => _selectedTemplateValue = value));
            content.AddAttribute(14, "ValueExpression", (Expression<Func<ELDANOR.Data.Models.Absence.SMSTemplate>>)(() => _selectedTemplateValue!));
            content.CloseComponent();
            content.CloseElement();

            // Delivery methods
            content.OpenElement(15, "div");
            content.AddAttribute(16, "class", "form-group");
            content.OpenElement(17, "div");
            content.AddAttribute(18, "class", "checkbox-group");
            content.OpenComponent<TelerikCheckBox<bool>>(19);
            content.AddAttribute(20, "Value", _sendSms);
            // Routed through OnSmsCheckChanged so that enabling SMS can strip existing text.
            content.AddAttribute(21, "ValueChanged", EventCallback.Factory.Create<bool>(this, val => OnSmsCheckChanged(val)));
            content.AddAttribute(22, "Id", "sendSmsCheck");
            content.CloseComponent();
            content.OpenElement(23, "label");
            content.AddAttribute(24, "for", "sendSmsCheck");
            content.AddContent(25, Localizer["SendAsSms"]);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(26, "div");
            content.AddAttribute(27, "class", "checkbox-group");
            content.OpenComponent<TelerikCheckBox<bool>>(28);
            content.AddAttribute(29, "Id", "sendEmailCheck");
            content.AddAttribute(30, "Value", _sendEmail);
            content.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _sendEmail = value));
            content.AddAttribute(32, "ValueExpression", (Expression<Func<bool>>)(() => _sendEmail));
            content.CloseComponent();
            content.OpenElement(33, "label");
            content.AddAttribute(34, "for", "sendEmailCheck");
            content.AddContent(35, Localizer["SendAsEmail"]);
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();

            // Email subject
            if (_sendEmail)
            {
                content.OpenElement(36, "div");
                content.AddAttribute(37, "class", "form-group");
                content.OpenElement(38, "label");
                content.AddContent(39, Localizer["EmailSubject"]);
                content.AddContent(40, ":");
                content.CloseElement();
                content.OpenComponent<TelerikTextBox>(41);
                content.AddAttribute(42, "Placeholder", (string)Localizer["EnterEmailSubject"]);
                content.AddAttribute(43, "MaxLength", EmailSubjectMaxLength);
                content.AddAttribute(44, "Width", "100%");
                content.AddAttribute(45, "Value", _emailSubject);
                content.AddAttribute(46, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _emailSubject = value));
                content.AddAttribute(47, "ValueExpression", (Expression<Func<string>>)(() => _emailSubject!));
                content.CloseComponent();
                content.CloseElement();
            }

            // Message text
            content.OpenElement(48, "div");
            content.AddAttribute(49, "class", "form-group");
            content.OpenElement(50, "label");
            content.AddContent(51, Localizer["Message"]);
            content.AddContent(52, ":");
            content.CloseElement();
            content.OpenComponent<TelerikTextArea>(53);
            content.AddAttribute(54, "Value", _messageText);
            // Every edit goes through OnMessageTextChanged, which may store a shorter string than
            // the user typed.
            content.AddAttribute(55, "ValueChanged", EventCallback.Factory.Create<string>(this, val => OnMessageTextChanged(val)));
            content.AddAttribute(56, "Rows", 6);
            content.AddAttribute(57, "Placeholder", (string)Localizer["EnterMessageText"]);
            content.AddAttribute(58, "Class", "full-width");
            content.CloseComponent();
            content.CloseElement();

            // Character count
            if (_messageText != null)
            {
                content.OpenElement(59, "div");
                content.AddAttribute(60, "class", "character-count text-muted");
                var info = CalculateSmsInfo(_messageText ?? "");
                content.OpenElement(61, "span");
                content.AddContent(62, Localizer["CharactersRemaining"]);
                content.AddContent(63, ": ");
                content.AddContent(64, MaxCharacters - info.CharacterCount);
                content.CloseElement();
                content.AddMarkupContent(65, "&nbsp;&bull;&nbsp;");
                content.OpenElement(66, "span");
                content.AddContent(67, Localizer["SmsCount"]);
                content.AddContent(68, ": ");
                content.AddContent(69, info.SmsCount);
                content.CloseElement();
                content.AddMarkupContent(70, "&nbsp;&bull;&nbsp;");
                content.OpenElement(71, "span");
                content.AddContent(72, Localizer["Encoding"]);
                content.AddContent(73, ": ");
                content.AddContent(74, info.Encoding);
                content.CloseElement();
                content.CloseElement();
            }

            // Options and send button
            content.OpenElement(75, "div");
            content.AddAttribute(76, "class", "form-group");
            content.OpenElement(77, "div");
            content.AddAttribute(78, "class", "checkbox-group");
            content.OpenComponent<TelerikCheckBox<bool>>(79);
            content.AddAttribute(80, "Id", "confidentialCheck");
            content.AddAttribute(81, "Value", _confidential);
            content.AddAttribute(82, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _confidential = value));
            content.AddAttribute(83, "ValueExpression", (Expression<Func<bool>>)(() => _confidential));
            content.CloseComponent();
            content.OpenElement(84, "label");
            content.AddAttribute(85, "for", "confidentialCheck");
            content.AddContent(86, Localizer["Confidential"]);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(87, "div");
            content.AddAttribute(88, "class", "checkbox-group");
            content.OpenComponent<TelerikCheckBox<bool>>(89);
            content.AddAttribute(90, "Id", "allowReplyCheck");
            content.AddAttribute(91, "Value", _allowReply);
            content.AddAttribute(92, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _allowReply = value));
            content.AddAttribute(93, "ValueExpression", (Expression<Func<bool>>)(() => _allowReply));
            content.CloseComponent();
            content.OpenElement(94, "label");
            content.AddAttribute(95, "for", "allowReplyCheck");
            content.AddContent(96, Localizer["AllowReply"]);
            content.CloseElement();
            content.CloseElement();
            content.OpenElement(97, "div");
            content.AddAttribute(98, "class", "form-group");
            content.OpenComponent<TelerikButton>(99);
            content.AddAttribute(100, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSend));
            content.AddAttribute(101, "ThemeColor", "primary");
            content.AddAttribute(102, "ChildContent", (RenderFragment)(button =>
            {
                button.AddContent(0, Localizer["Send"]);
            }));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();

            content.CloseElement();
        }

        #endregion

        /// <summary>
        /// Loads templates only while visible and only while the list is empty, so they are fetched
        /// once per component instance. A failed load leaves the list empty and is retried on the
        /// next parameter update while visible.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (IsVisible && _templates.Count == 0)
            {
                await LoadTemplates();
            }
        }

        private async Task LoadTemplates()
        {
            try
            {
                // The returned list is extended in place with the custom-text entry below.
                var templates = await Api.GetSmsTemplatesAsync();

                // Add "Custom text" option
                templates.Add(new ELDANOR.Data.Models.Absence.SMSTemplate
                {
                    ID = 0,
                    Description = Localizer["CustomText"],
                    TemplateText = "",
                    Confidential = false
                });

                _templates = templates;
            }
            catch (Exception ex)
            {
                // On failure _templates keeps its previous (empty) value and the dropdown shows no
                // entries.
                Notify.ShowErrorNotification(Localizer["ErrorLoadingTemplates"], ex);
            }
        }

        /// <summary>
        /// Stripping happens only when SMS is switched on; switching it off does not restore
        /// removed characters.
        /// </summary>
        private void OnSmsCheckChanged(bool value)
        {
            _sendSms = value;

            // When SMS mode is activated and UCS2 is not allowed, remove any UCS2 characters
            if (value && !AllowUCS2 && !string.IsNullOrWhiteSpace(_messageText))
            {
                _messageText = RemoveUCS2Characters(_messageText);
            }
        }

        /// <summary>
        /// Filtering runs before truncation, so removed characters do not count toward the limit.
        /// For example, 805 typed characters containing 10 non-GSM ones become 795 and are kept
        /// whole.
        /// </summary>
        private void OnMessageTextChanged(string value)
        {
            // For SMS, prevent UCS2 characters if not allowed
            if (_sendSms && !AllowUCS2)
            {
                value = RemoveUCS2Characters(value);
            }

            // Enforce character limit
            if (value.Length <= MaxCharacters)
            {
                _messageText = value;
            }
            else
            {
                _messageText = value.Substring(0, MaxCharacters);
            }
        }

        /// <summary>
        /// Checks run in order: message present, at least one channel, subject when email is
        /// chosen; the first failure shows a warning and stops.
        /// </summary>
        private async Task HandleSend()
        {
            if (string.IsNullOrWhiteSpace(_messageText))
            {
                Notify.ShowWarningNotification(Localizer["PleaseEnterMessage"]);
                return;
            }

            if (!_sendSms && !_sendEmail)
            {
                Notify.ShowWarningNotification(Localizer["PleaseSelectDeliveryMethod"]);
                return;
            }

            if (_sendEmail && string.IsNullOrWhiteSpace(_emailSubject))
            {
                Notify.ShowWarningNotification(Localizer["PleaseEnterEmailSubject"]);
                return;
            }

            try
            {
                // An empty subject is sent when none was entered, which only occurs for SMS-only
                // sends after the check above.
                await Api.SendSmsAsync(Student!.CurrentStudentLogin, _messageText, _sendSms, _sendEmail, _emailSubject ?? "", _confidential, _allowReply);
                // The recipient count argument is always "1" since the popup targets a single
                // student.
                Notify.ShowSuccessNotification(Localizer["MessageSentSuccessfully", ["1"]]);
                await ClosePopup();
            }
            catch (Exception ex)
            {
                // On failure the popup stays open with all inputs intact so the user can retry.
                Notify.ShowErrorNotification(Localizer["ErrorSendingMessage"], ex);
            }
        }

        private async Task HandleCancel()
        {
            await ClosePopup();
        }

        private async Task ClosePopup()
        {
            // Set locally before notifying the parent so this component stops rendering the window
            // even before the parent's binding round-trips.
            IsVisible = false;
            await IsVisibleChanged.InvokeAsync(false);
            _messageText = null;
            // Null goes through the setter without touching message or confidential, so those are
            // reset explicitly on neighbouring lines.
            _selectedTemplateValue = null;
            _sendSms = true;
            _sendEmail = false;
            _emailSubject = null;
            _confidential = false;
            _allowReply = false;
        }

        #region Private Methods

        /// <summary>
        /// Calculates SMS character information including SMS count and encoding.
        /// SMS messages use concatenated SMS (multiple parts):
        /// - 7-bit GSM (standard Latin characters): 160 chars for first part, 153 chars per additional part
        /// - UCS-2 (Unicode): 70 chars for first part, 67 chars per additional part
        /// Extended characters (^{}\[~]|€) count as 2 characters each.
        /// </summary>
        private static SmsCharacterInfo CalculateSmsInfo(string text)
        {
            // Doubles as a sentinel: the comparison below tests this exact string, so the label
            // and the check must change together.
            var encoding = "7 bit";
            var characterCount = 0;

            // Iterates UTF-16 code units, so a character outside the Basic Multilingual Plane is a
            // surrogate pair and adds 4 units.
            foreach (char c in text)
            {
                if (SevenBitChars.Contains(c))
                {
                    characterCount++;
                }
                else if (ExtensionChars.Contains(c))
                {
                    characterCount += 2;
                }
                else
                {
                    // One such character anywhere switches the whole message to UCS-2 limits,
                    // while characters already seen keep their one- or two-unit weights.
                    encoding = "UCS-2";
                    characterCount += 2;
                }
            }

            int smsCount;
            if (encoding == "7 bit")
            {
                // A single 7-bit part holds 160 units, and longer texts use 153 per part: 160
                // gives 1, 161 gives ceil(161/153) = 2, 307 gives ceil(307/153) = 3.
                smsCount = characterCount <= 160 ? 1 : (int)Math.Ceiling(characterCount / 153.0);
            }
            else
            {
                // UCS-2 allows 70 units in one part, then 67 per part: "Hello" plus one Cyrillic
                // letter counts 5 + 2 = 7, so 1 part; 100 units give ceil(100/67) = 2.
                smsCount = characterCount <= 70 ? 1 : (int)Math.Ceiling(characterCount / 67.0);
            }

            return new SmsCharacterInfo(characterCount, smsCount, encoding);
        }

        /// <summary>
        /// Removes UCS2 characters from the text, keeping only GSM 03.38 compatible characters.
        /// </summary>
        private static string RemoveUCS2Characters(string text)
        {
            // Keeps characters from either set in their original order and drops everything else.
            // For example, text with two accented letters not in the sets comes back two
            // characters shorter, and empty input returns an empty string.
            var result = new System.Text.StringBuilder(text.Length);

            foreach (char c in text)
            {
                if (SevenBitChars.Contains(c) || ExtensionChars.Contains(c))
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Represents SMS character count information.
        /// </summary>
        private record SmsCharacterInfo(int CharacterCount, int SmsCount, string Encoding);

        #endregion
    }
}
