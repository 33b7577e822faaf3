/*
 * Renders, in hand-written render-tree code, a modal window for sending one message to a set of
 * selected students by SMS, by email, as a CSV export, or any mix of these. BuildRenderTree draws
 * nothing while IsVisible is false. Otherwise it hands three fragments (title, content, actions)
 * to a TelerikWindow, and the content shows only the inputs that the checked delivery options
 * need. When the dialog is shown with no templates loaded, OnParametersSetAsync fetches the SMS
 * templates and marks the message box to be focused after the next render. SendMessages checks the
 * inputs, builds a BulkMessageRequest and passes it to the parent through OnMessageSent, then
 * CloseDialog hides the window and clears everything entered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Threading.Tasks;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Dialogs;

public class BulkMessageDialog : ComponentBase
{
    [Parameter] public bool IsVisible { get; set; }
    [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
    /// <summary>
    /// Defaults to an empty list, so the selection count in the content renders as 0 rather than
    /// failing when the parent passes nothing.
    /// </summary>
    [Parameter] public List<int> SelectedStudentIds { get; set; } = new();
    /// <summary>
    /// The three delivery flags come from the parent, but the checkboxes also write them here, and
    /// CloseDialog or HandleVisibleChanged set them back to false.
    /// </summary>
    [Parameter] public bool SendSms { get; set; }
    [Parameter] public bool SendEmail { get; set; }
    [Parameter] public bool ExportCsv { get; set; }
    [Parameter] public EventCallback<BulkMessageRequest> OnMessageSent { get; set; }

    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;
    [Inject] private TranslationService Localizer { get; set; } = null!;

    /// <summary>
    /// Added as a valueless attribute to every element and embedded in the raw markup strings, so
    /// styles scoped to this attribute also reach the hand-built markup.
    /// </summary>
    private const string CssScope = "b-74gu7hjyeo";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning early leaves the window out of the tree entirely, rather than rendering it
        // hidden.
        if (!IsVisible)
            return;

        builder.OpenComponent<TelerikWindow>(0);
        builder.AddComponentParameter(1, "Class", "bulk-message-window");
        builder.AddComponentParameter(2, "Width", "700px");
        builder.AddComponentParameter(3, "Height", "auto");
        builder.AddComponentParameter(4, "Visible", IsVisible);
        // Closing through the window itself goes to HandleVisibleChanged, so the parent's binding
        // is updated and the form is reset.
        builder.AddComponentParameter(5, "VisibleChanged", EventCallback.Factory.Create<bool>(this, HandleVisibleChanged));
        builder.AddComponentParameter(6, "WindowTitle", new RenderFragment(RenderTitle));
        builder.AddComponentParameter(7, "WindowContent", new RenderFragment(RenderContent));
        builder.AddComponentParameter(8, "WindowActions", new RenderFragment(RenderActions));
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, $"<span class=\"bi bi-envelope\" {CssScope}></span> ");
        builder.AddContent(1, Localizer["SendBulkMessage"]);
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Adds the is-sending class while SendMessages is awaiting the parent; otherwise a
        // trailing space is left in the class string.
        builder.AddAttribute(1, "class", "bulk-message-container " + (_isSending ? "is-sending" : string.Empty));
        builder.AddAttribute(2, CssScope);

        // Selected Students Info
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "selection-info");
        builder.AddAttribute(5, CssScope);
        builder.AddMarkupContent(6, $"<span class=\"bi bi-people\" {CssScope}></span> ");
        builder.OpenElement(7, "strong");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, SelectedStudentIds.Count);
        builder.CloseElement();
        builder.AddContent(10, " ");
        builder.AddContent(11, Localizer["StudentsSelected"]);
        builder.CloseElement();

        // Send Options
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "form-group");
        builder.AddAttribute(14, CssScope);
        // No for id is passed, because this label heads a group of three checkboxes rather than
        // one input.
        AddLabel(builder, 15, null, "DeliveryOptions");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "delivery-options");
        builder.AddAttribute(18, CssScope);
        // Each option receives its current value, a setter used as ValueChanged, and an expression
        // naming the same property for the Telerik ValueExpression parameter.
        AddDeliveryOption(builder, 19, SendSms, value => SendSms = value, () => SendSms, "SendAsSms");
        AddDeliveryOption(builder, 20, SendEmail, value => SendEmail = value, () => SendEmail, "SendAsEmail");
        AddDeliveryOption(builder, 21, ExportCsv, value => ExportCsv = value, () => ExportCsv, "CsvExport");
        builder.CloseElement();
        builder.CloseElement();

        // SMS Template Selection
        if (SendSms)
        {
            // The expression points at the template property, so the dropdown binds to the same
            // member that ValueChanged assigns.
            Expression<Func<int?>> templateExpression = () => _selectedTemplateId;
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "form-group");
            builder.AddAttribute(24, CssScope);
            AddLabel(builder, 25, "sms-template", "SMSTemplate");
            builder.OpenComponent<TelerikDropDownList<SMSTemplate, int?>>(26);
            builder.AddComponentParameter(27, "Id", "sms-template");
            builder.AddComponentParameter(28, "Data", _templates);
            builder.AddComponentParameter(29, "TextField", "Description");
            builder.AddComponentParameter(30, "ValueField", "ID");
            builder.AddComponentParameter(31, "DefaultText", Localizer["SelectTemplate"]);
            builder.AddComponentParameter(32, "Value", _selectedTemplateId);
            // Assigning here goes through the property setter, which replaces _messageText with
            // the chosen template's text; for example, picking template ID 3 overwrites anything
            // already typed.
            builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _selectedTemplateId = value));
            builder.AddComponentParameter(34, "ValueExpression", templateExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Email Subject
        if (SendEmail)
        {
            Expression<Func<string>> subjectExpression = () => _emailSubject;
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "form-group");
            builder.AddAttribute(37, CssScope);
            AddLabel(builder, 38, "email-subject", "EmailSubject");
            builder.OpenComponent<TelerikTextBox>(39);
            builder.AddComponentParameter(40, "Id", "email-subject");
            builder.AddComponentParameter(41, "Placeholder", Localizer["EnterEmailSubject"]);
            builder.AddComponentParameter(42, "Value", _emailSubject);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _emailSubject = value));
            builder.AddComponentParameter(44, "ValueExpression", subjectExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Message Text
        if (SendSms || SendEmail)
        {
            // SMS and email share this one text box, so it appears when either is checked.
            Expression<Func<string>> messageExpression = () => _messageText;
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "form-group");
            builder.AddAttribute(47, CssScope);
            AddLabel(builder, 48, "message-text", "MessageText");
            builder.OpenComponent<TelerikTextArea>(49);
            builder.AddComponentParameter(50, "Id", "message-text");
            builder.AddComponentParameter(51, "Rows", 6);
            builder.AddComponentParameter(52, "Placeholder", Localizer["EnterMessageText"]);
            // The text area stops input at 800 characters, and the counter below shows the current
            // length, e.g. "120 / 800".
            builder.AddComponentParameter(53, "MaxLength", MaxCharacters);
            builder.AddComponentParameter(54, "Value", _messageText);
            builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _messageText = value));
            builder.AddComponentParameter(56, "ValueExpression", messageExpression);
            // The captured reference is used by OnAfterRenderAsync for focusing; it is only set
            // while SMS or email is checked.
            builder.AddComponentReferenceCapture(57, component => _messageTextAreaRef = (TelerikTextArea)component);
            builder.CloseComponent();
            builder.OpenElement(58, "small");
            builder.AddAttribute(59, "class", "character-count");
            builder.AddAttribute(60, CssScope);
            builder.AddContent(61, _messageText?.Length ?? 0);
            builder.AddContent(62, " / ");
            builder.AddContent(63, MaxCharacters);
            builder.CloseElement();
            builder.CloseElement();
        }

        // CSV Info
        if (ExportCsv && !SendSms && !SendEmail)
        {
            // The CSV hint appears only when export is the sole option, since no message fields
            // are shown then.
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "csv-info");
            builder.AddAttribute(66, CssScope);
            builder.AddMarkupContent(67, $"<span class=\"bi bi-info\" {CssScope}></span> ");
            builder.OpenElement(68, "p");
            builder.AddAttribute(69, CssScope);
            builder.AddContent(70, Localizer["CSVExportInfo"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Action Buttons
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "form-group");
        builder.AddAttribute(73, CssScope);
        builder.OpenComponent<TelerikButton>(74);
        // The button stays enabled whatever the inputs are; SendMessages does the checking and
        // reports problems as warnings.
        builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessages));
        builder.AddComponentParameter(76, "ThemeColor", "primary");
        builder.AddComponentParameter(77, "Enabled", !_isSending);
        builder.AddComponentParameter(78, "ChildContent", new RenderFragment(content => content.AddContent(0, GetSendButtonText())));
        builder.CloseComponent();
        builder.CloseElement();

        // The overlay with a spinner covers the form for the same span in which the send button is
        // disabled.
        if (_isSending)
        {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "loading-overlay");
            builder.AddAttribute(81, "role", "status");
            builder.AddAttribute(82, "aria-label", Localizer["Loading"]);
            builder.AddAttribute(83, CssScope);
            builder.OpenComponent<TelerikLoader>(84);
            builder.AddComponentParameter(85, "Size", "md");
            builder.AddComponentParameter(86, "Type", LoaderType.ConvergingSpinner);
            builder.AddComponentParameter(87, "ThemeColor", "primary");
            builder.CloseComponent();
            builder.OpenElement(88, "p");
            builder.AddAttribute(89, "class", "loading-text");
            builder.AddAttribute(90, CssScope);
            builder.AddContent(91, Localizer["SendingMessages"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<WindowAction>(0);
        builder.AddComponentParameter(1, "Name", "Close");
        // The close action calls CloseDialog directly, which resets the same state as
        // HandleVisibleChanged does on hide.
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.CloseComponent();
    }

    private void AddLabel(RenderTreeBuilder builder, int sequence, string? forId, string textKey)
    {
        // A region gives the helper its own sequence numbers starting at 0, so they cannot clash
        // with the caller's; the caller's sequence number identifies the whole label.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        // The for attribute is emitted only when an id is given, linking the label to the matching
        // input Id.
        if (forId != null)
            builder.AddAttribute(1, "for", forId);
        builder.AddAttribute(2, CssScope);
        builder.AddContent(3, Localizer[textKey]);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddDeliveryOption(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression, string textKey)
    {
        // A region here too, so the three calls with sequences 19, 20 and 21 can each reuse the
        // inner numbers 0 to 9.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "delivery-option");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<TelerikCheckBox<bool>>(3);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddComponentParameter(6, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, Localizer[textKey]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private async Task HandleVisibleChanged(bool visible)
    {
        // The local parameter is updated before the parent is told, so this component renders
        // hidden even before the parent re-renders.
        IsVisible = visible;
        await IsVisibleChanged.InvokeAsync(visible);

        // The form is cleared only on hide, so reopening starts empty; showing the window keeps
        // whatever is present.
        if (!visible)
        {
            _messageText = string.Empty;
            _emailSubject = string.Empty;
            _selectedTemplateId = null;
            SendSms = false;
            SendEmail = false;
            ExportCsv = false;
        }
    }

    /// <summary>
    /// Reads and writes _rawTemplateId; the setter also copies the template text into the message
    /// box.
    /// </summary>
    private int? _selectedTemplateId
    {
        get => _rawTemplateId;
        set
        {
            _rawTemplateId = value;
            if (value.HasValue)
            {
                // If templates were never loaded or no template has this ID, the message text is
                // left as it is; a null TemplateText becomes an empty message.
                var t = _templates.FirstOrDefault(t => t.ID == value.Value);
                if (t != null)
                {
                    _messageText = t.TemplateText ?? string.Empty;
                }
            }
        }
    }
    private int? _rawTemplateId;

    private List<SMSTemplate> _templates = new();
    private string _messageText = string.Empty;
    private string _emailSubject = string.Empty;
    private bool _isSending;
    private const int MaxCharacters = 800;
    /// <summary>
    /// Set once templates have been requested, and cleared after the next render that finds the
    /// text area.
    /// </summary>
    private bool _shouldFocus;
    private TelerikTextArea? _messageTextAreaRef;

    protected override async Task OnParametersSetAsync()
    {
        // Templates load only while visible and the list is empty; after a failed or empty load,
        // the next parameter update while visible tries again.
        if (IsVisible && !_templates.Any())
        {
            await LoadTemplates();
            _shouldFocus = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The text area exists only while SMS or email is checked, so the focus request waits,
        // still flagged, until a render in which it is present.
        if (_shouldFocus && IsVisible && _messageTextAreaRef is not null)
        {
            try
            {
                await _messageTextAreaRef.FocusAsync();
            }
            catch
            {
                // ignore focus failures
            }
            // Cleared even when focusing threw, so focus is attempted once per template load.
            _shouldFocus = false;
        }
    }

    private async Task LoadTemplates()
    {
        try
        {
            // On an exception the list keeps its previous contents and no notification is shown,
            // so the dropdown simply offers no choices.
            _templates = await Api.GetSmsTemplatesAsync();
        }
        catch (Exception)
        {
            // no-op: templates remain empty
        }
    }

    private bool IsValid()
    {
        // Check if at least one delivery method is selected
        if (!SendSms && !SendEmail && !ExportCsv)
            return false;

        // Check if students are selected
        if (!SelectedStudentIds.Any())
            return false;

        if (ExportCsv && !SendSms && !SendEmail)
        {
            return true; // CSV only doesn't need message text
        }

        // Check email subject if SendEmail is selected
        if (SendEmail && string.IsNullOrWhiteSpace(_emailSubject))
            return false;

        if (string.IsNullOrWhiteSpace(_messageText))
            return false;

        return true;
    }

    private string GetSendButtonText()
    {
        // CSV together with SMS or email shows SendAndExport, CSV alone shows ExportToCSV, and
        // anything else shows Send.
        if (ExportCsv && (SendSms || SendEmail))
            return Localizer["SendAndExport"];
        if (ExportCsv)
            return Localizer["ExportToCSV"];
        return Localizer["Send"];
    }

    private async Task SendMessages()
    {
        // Validate before sending
        if (!SendSms && !SendEmail && !ExportCsv)
        {
            // The checks run in order and stop at the first failure, so only one warning is shown
            // per click.
            Notify.ShowWarningNotification(Localizer["PleaseSelectDeliveryMethod"]);
            return;
        }

        if (SendSms && string.IsNullOrWhiteSpace(_messageText))
        {
            Notify.ShowWarningNotification(Localizer["PleaseEnterMessage"]);
            return;
        }

        // For email, a missing subject is reported before missing text; with both blank, only the
        // subject warning appears.
        if (SendEmail && (string.IsNullOrWhiteSpace(_emailSubject) || string.IsNullOrWhiteSpace(_messageText)))
        {
            if (string.IsNullOrWhiteSpace(_emailSubject))
                Notify.ShowWarningNotification(Localizer["PleaseEnterEmailSubject"]);
            else if (string.IsNullOrWhiteSpace(_messageText))
                Notify.ShowWarningNotification(Localizer["PleaseEnterMessage"]);
            return;
        }

        // Set before the first await, so the render during the parent's work shows the overlay and
        // disables the button.
        _isSending = true;

        try
        {
            // SMS plus email maps to Both, email alone to Email, and SMS alone to SMS.
            var request = new BulkMessageRequest
            {
                StudentIds = SelectedStudentIds,
                SendSms = SendSms,
                SendEmail = SendEmail,
                ExportCsv = ExportCsv,
                TemplateId = _selectedTemplateId,
                MessageText = _messageText,
                EmailSubject = _emailSubject,
                MessageType = SendSms && SendEmail ? MessageType.Both : SendEmail ? MessageType.Email : SendSms ? MessageType.SMS : MessageType.Both
            };

            // Without a parent handler nothing is sent, and the dialog still closes.
            if (OnMessageSent.HasDelegate)
            {
                await OnMessageSent.InvokeAsync(request);
            }

            // Reached only if the parent callback completes without throwing; on an exception the
            // dialog stays open with its input and shows the error.
            await CloseDialog();
        }
        catch (Exception ex)
        {
            Notify.ShowErrorNotification(Localizer["Error"], ex);
        }
        finally
        {
            // Runs on success and on failure, so the form is never left locked in the sending
            // state.
            _isSending = false;
        }
    }

    private async Task CloseDialog()
    {
        IsVisible = false;
        // The parent is notified before the fields are cleared, and the form is reset even if the
        // dialog was never sent from.
        await IsVisibleChanged.InvokeAsync(false);
        _messageText = string.Empty;
        _emailSubject = string.Empty;
        // Assigning null through the setter leaves the message untouched, since the template
        // lookup runs only for a value.
        _selectedTemplateId = null;
        SendSms = false;
        SendEmail = false;
        ExportCsv = false;
    }
}
