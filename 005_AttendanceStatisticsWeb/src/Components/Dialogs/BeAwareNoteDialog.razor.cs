/*
 * Shows a modal window for viewing, editing or clearing a student's free-text note, and saves it
 * through the absence API. The parent opens it by setting IsVisible together with the Student and
 * any ExistingNoteText, and OnParametersSet copies that text into a local editable field. The
 * Save/Delete button runs SaveNote, which sends the text, mirrors it onto the Student object and
 * then closes the window through CloseDialog. CloseDialog is also wired to the window's close
 * action, and reports the hidden state back through IsVisibleChanged. A saving flag locks the
 * inputs and shows a spinner while the API call is in flight.
 */
#pragma warning disable 1591

namespace AttendanceStatistics.Web.Components.Dialogs
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Telerik.Blazor.Components;
    using AttendanceStatistics.Web.Managers;
    using AttendanceStatistics.Web.Models;
    using AttendanceStatistics.Web.Services;
    using AttendanceStatistics.Web.Localization;

    public class BeAwareNoteDialog : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Nothing is rendered while IsVisible is false, so the window and its text area are
            // removed from the page entirely rather than hidden.
            if (IsVisible)
            {
                // The integer on each builder call is a fixed sequence number the renderer uses to
                // match output between renders, so each call site must keep its own constant
                // value.
                __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikWindow>(0);
                __builder.AddComponentParameter(1, "Class", "beaware-note-window");
                __builder.AddComponentParameter(2, "Width", "600px");
                __builder.AddComponentParameter(3, "Height", "auto");
                // Inside this branch IsVisible is true, so the window is always told it is
                // visible; hiding happens by skipping the branch.
                __builder.AddComponentParameter(4, "Visible", IsVisible);
                __builder.AddAttribute(5, "WindowTitle", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(6, "<span class=\"bi bi-chat-square-text\" b-03fx8ydqwv></span>\n            ");
                    __builder2.AddContent(7, Localizer["BeAwareNote"]);
                }
                ));
                __builder.AddAttribute(8, "WindowContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(9, "div");
                    __builder2.AddAttribute(10, "class", "beaware-note-container");
                    // The bare attribute added to each element ties it to this component's scoped
                    // stylesheet.
                    __builder2.AddAttribute(11, "b-03fx8ydqwv");
                    __builder2.OpenElement(12, "div");
                    __builder2.AddAttribute(13, "class", "student-info");
                    __builder2.AddAttribute(14, "b-03fx8ydqwv");
                    __builder2.OpenElement(15, "label");
                    __builder2.AddAttribute(16, "b-03fx8ydqwv");
                    __builder2.AddContent(17, Localizer["Student"]);
                    __builder2.AddContent(18, ":");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(19, "\n                    ");
                    __builder2.OpenElement(20, "strong");
                    __builder2.AddAttribute(21, "b-03fx8ydqwv");
                    // Student must be set whenever the window is visible, because its display name
                    // is read here unconditionally.
                    __builder2.AddContent(22, Student.DisplayName);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(23, "\n\n                ");
                    __builder2.OpenElement(24, "div");
                    __builder2.AddAttribute(25, "class", "form-group");
                    __builder2.AddAttribute(26, "b-03fx8ydqwv");
                    __builder2.OpenElement(27, "label");
                    __builder2.AddAttribute(28, "for", "note-text");
                    __builder2.AddAttribute(29, "b-03fx8ydqwv");
                    __builder2.AddContent(30, Localizer["NoteText"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(31, "\n                    ");
                    __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikTextArea>(32);
                    __builder2.AddComponentParameter(33, "Id", "note-text");
                    __builder2.AddComponentParameter(34, "Rows", new int?(8));
                    __builder2.AddComponentParameter(35, "Placeholder", (string)Localizer["EnterBeAwareNoteText"]);
                    // The 4000 limit here must match the fixed "/ 4000" text in the counter below;
                    // changing one without the other makes the counter misleading.
                    __builder2.AddComponentParameter(36, "MaxLength", new int?(4000));
                    __builder2.AddComponentParameter(37, "Enabled", !isSaving);
                    __builder2.AddComponentParameter(38, "Value", noteText);
                    // Two-way binding: each edit writes the new value into noteText and re-renders
                    // this component, which refreshes the character counter and the Save/Delete
                    // label.
                    __builder2.AddComponentParameter(39, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => noteText = __value, noteText)));
                    __builder2.AddComponentParameter(40, "ValueExpression", (global::System.Linq.Expressions.Expression<global::System.Func<string>>)(() => noteText));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(41, "\n                    ");
                    __builder2.OpenElement(42, "small");
                    __builder2.AddAttribute(43, "class", "character-count");
                    __builder2.AddAttribute(44, "b-03fx8ydqwv");
                    // Relies on noteText being non-null; the field initializer and the ?? fallback
                    // in OnParametersSet give it a non-null starting value.
                    __builder2.AddContent(45, noteText.Length);
                    __builder2.AddContent(46, " / 4000 ");
                    __builder2.AddContent(47, Localizer["Characters"]);
                    __builder2.CloseElement();
                    if (_showValidation && string.IsNullOrWhiteSpace(noteText))
                    {
                        __builder2.OpenElement(48, "div");
                        __builder2.AddAttribute(49, "class", "validation-message text-danger");
                        __builder2.AddAttribute(50, "b-03fx8ydqwv");
                        __builder2.AddMarkupContent(51, "<span class=\"bi bi-exclamation\" b-03fx8ydqwv></span>\n                            ");
                        __builder2.AddContent(52, Localizer["NoteTextRequired"]);
                        __builder2.CloseElement();
                    }
                    __builder2.OpenElement(53, "small");
                    __builder2.AddAttribute(54, "class", "help-text");
                    __builder2.AddAttribute(55, "b-03fx8ydqwv");
                    __builder2.AddMarkupContent(56, "<span class=\"bi bi-info\" b-03fx8ydqwv></span>\n                        ");
                    __builder2.AddContent(57, Localizer["BeAwareNoteHelp"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    // The hint about clearing the text to delete the note appears only while the
                    // text has non-whitespace content, i.e. while the button reads Save.
                    if (!string.IsNullOrWhiteSpace(noteText) && !string.IsNullOrWhiteSpace(noteText))
                    {
                        __builder2.OpenElement(58, "div");
                        __builder2.AddAttribute(59, "class", "delete-section");
                        __builder2.AddAttribute(60, "b-03fx8ydqwv");
                        __builder2.OpenElement(61, "small");
                        __builder2.AddAttribute(62, "class", "text-muted");
                        __builder2.AddAttribute(63, "b-03fx8ydqwv");
                        __builder2.AddMarkupContent(64, "<span class=\"bi bi-exclamation\" b-03fx8ydqwv></span>\n                            ");
                        __builder2.AddContent(65, Localizer["ClearNoteToDelete"]);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    // The spinner is visible only while SaveNote is awaiting the API call.
                    if (isSaving)
                    {
                        __builder2.OpenElement(66, "div");
                        __builder2.AddAttribute(67, "class", "loading-container");
                        __builder2.AddAttribute(68, "role", "status");
                        __builder2.AddAttribute(69, "aria-label", Localizer["Loading"]);
                        __builder2.AddAttribute(70, "b-03fx8ydqwv");
                        __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikLoader>(71);
                        __builder2.AddComponentParameter(72, "Size", "md");
                        __builder2.AddComponentParameter(73, "Type", global::Telerik.Blazor.Components.LoaderType.ConvergingSpinner);
                        __builder2.AddComponentParameter(74, "ThemeColor", "primary");
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(75, "\n                        ");
                        __builder2.OpenElement(76, "p");
                        __builder2.AddAttribute(77, "class", "loading-text");
                        __builder2.AddAttribute(78, "b-03fx8ydqwv");
                        __builder2.AddContent(79, Localizer["SavingNote"]);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.OpenElement(80, "div");
                    __builder2.AddAttribute(81, "class", "form-group");
                    __builder2.AddAttribute(82, "b-03fx8ydqwv");
                    __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikButton>(83);
                    // Disabling the button while isSaving is set stops a second click from
                    // starting a parallel save.
                    __builder2.AddComponentParameter(84, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveNote));
                    __builder2.AddComponentParameter(85, "ThemeColor", "primary");
                    __builder2.AddComponentParameter(86, "Enabled", !isSaving);
                    __builder2.AddAttribute(87, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        // Empty or whitespace-only text turns the button into Delete; for example
                        // "   " shows Delete, while "x" shows Save.
                        __builder3.AddContent(88, string.IsNullOrWhiteSpace(noteText) ? Localizer["Delete"] : Localizer["Save"]);
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                ));
                __builder.AddAttribute(89, "WindowActions", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenComponent<global::Telerik.Blazor.Components.WindowAction>(90);
                    __builder2.AddComponentParameter(91, "Name", "Close");
                    // The window's close button goes through the same path as a successful save,
                    // so the parent is notified in both cases.
                    __builder2.AddComponentParameter(92, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseDialog));
                    __builder2.CloseComponent();
                }
                ));
                __builder.CloseComponent();
            }
        }
        #pragma warning restore 1998

    /// <summary>
    /// True only for the duration of SaveNote; it disables the text area and button and shows the
    /// loader.
    /// </summary>
    private bool isSaving = false;

    /// <summary>
    /// Paired with IsVisibleChanged so a parent can two-way bind the window's visibility.
    /// </summary>
    [Parameter]
    public bool IsVisible { get; set; }

    [Parameter]
    public EventCallback<bool> IsVisibleChanged { get; set; }

    [Parameter]
    public Student Student { get; set; }

    /// <summary>
    /// Text to seed the editor with when the window opens; null is treated as an empty note.
    /// </summary>
    [Parameter]
    public string ExistingNoteText { get; set; }

    [Inject]
    private NotificationManager Notify { get; set; } = default!;

    [Inject]
    private AbsenceApiService Api { get; set; } = default!;

    [Inject]
    private TranslationService Localizer { get; set; } = default!;


    /// <summary>
    /// Working copy of the note, edited by the text area and sent on save; it is separate from
    /// ExistingNoteText so that cancelling leaves the parent's value untouched.
    /// </summary>
    private string noteText = string.Empty;
    private bool _showValidation;

    /// <summary>
    /// Runs each time the parent supplies parameters; while visible it reseeds noteText from
    /// ExistingNoteText, so it reflects the parent's value at that moment rather than earlier
    /// edits.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsVisible)
        {
            noteText = ExistingNoteText ?? string.Empty;
            _showValidation = false;
        }
    }

    /// <summary>
    /// The same call is made whether the button reads Save or Delete; the text is sent unchanged,
    /// including whitespace.
    /// </summary>
    private async Task SaveNote()
    {
        isSaving = true;
        try
        {
            // If this call throws, nothing below it runs: the Student object keeps its old note
            // and the window stays open.
            await Api.CreateBeAwareNoteAsync(noteText, Student.CurrentSLI_ID);

            // Update local student immediately for instant UI feedback
            Student.BeawareNote = string.IsNullOrWhiteSpace(noteText) ? null : noteText;

            // Closing happens only after a successful save, so a failure leaves the user's text in
            // place for another try.
            await CloseDialog();
        }
        catch (Exception ex)
        {
            // Errors are reported through the notification manager rather than rethrown, keeping
            // the dialog usable.
            Notify.ShowErrorNotification(Localizer["ErrorAddingNote"], ex);
        }
        finally
        {
            // Runs on both success and failure; on success CloseDialog has already hidden the
            // window by this point.
            isSaving = false;
        }
    }

    #pragma warning disable 1998
    /// <summary>
    /// Shared by the close action and a successful save; it updates the local flag first so this
    /// component stops rendering the window even if the parent does not react.
    /// </summary>
    private async Task CloseDialog()
    {
        IsVisible = false;
        // Notifies a bound parent of the new visibility; with no handler attached, invoking the
        // callback does nothing.
        await IsVisibleChanged.InvokeAsync(false);
        // Clears the working text and validation flag so no edits linger while hidden; the next
        // opening reseeds the text from ExistingNoteText.
        noteText = string.Empty;
        _showValidation = false;
    }
    #pragma warning restore 1998
    }
}
#pragma warning restore 1591
