/*
 * Shows a modal Telerik window in which a user writes a note for one student, either as a new note
 * or as an edit of a passed-in note, and saves it through the absence API. The parent opens the
 * window by setting IsVisible, and chooses edit mode by also passing EditingNote. OnParametersSet
 * then fills the form fields from that note, and the render methods draw them. On save, HandleSave
 * sends the note to the API. It then either changes the passed-in note object or appends a new one
 * to the parent's Notes list, and finally ClosePopup hides the window and clears the form.
 */
using System.Linq.Expressions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;

namespace AttendanceStatistics.Web.Components.Popups
{
    public class NotePopup : ComponentBase
    {
        /// <summary>
        /// Not read by any method in this component; the add path uses StudentSliId and the title
        /// uses StudentName instead.
        /// </summary>
        [Parameter] public Student Student { get; set; }
        [Parameter] public bool IsVisible { get; set; }
        [Parameter] public EventCallback<bool> IsVisibleChanged { get; set; }
        [Parameter] public int StudentSliId { get; set; }
        [Parameter] public string StudentName { get; set; }
        /// <summary>
        /// While IsVisible is true, a non-null value puts the popup in edit mode and prefills the
        /// form from it. HandleSave writes the saved values back into this same object, so the
        /// parent sees them through its reference.
        /// </summary>
        [Parameter] public NewNote EditingNote { get; set; } // For editing existing notes
        
        [Inject] private TranslationService Localizer { get; set; }
        [Inject] private UserAccessManager UserAccess { get; set; }
        [Inject] private NotificationManager Notify { get; set; }
        [Inject] private AbsenceApiService Api { get; set; }
        /// <summary>
        /// The add path appends the newly created note to this list object, so a list passed in by
        /// the parent receives it without a reload.
        /// </summary>
        [Parameter] public List<NewNote> Notes { get; set; } = new List<NewNote>();
        
        /// <summary>
        /// Bound two-way to the text area, and set to null by ClosePopup.
        /// </summary>
        private string noteText;
        private bool _isVisibleForStudent;
        private bool _isVisibleOnlyForCounselor;
        private bool _isEditMode;
        /// <summary>
        /// Drives the Enabled flag of the visible-for-student checkbox; it is false whenever
        /// counselor-only is checked.
        /// </summary>
        private bool _isVisibleForStudentEnabled = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While hidden, the component renders nothing at all, so the window and its inputs are
            // not in the render tree.
            if (!IsVisible)
            {
                return;
            }

            builder.OpenComponent<TelerikWindow>(0);
            builder.AddAttribute(1, "Visible", IsVisible);
            // Routes the window's own visibility change, such as the user closing it from the
            // window itself, through OnVisibleChanged so the parent is told as well.
            builder.AddAttribute(2, "VisibleChanged", EventCallback.Factory.Create<bool>(this, OnVisibleChanged));
            builder.AddAttribute(3, "Modal", true);
            builder.AddAttribute(4, "Width", "500px");
            builder.AddAttribute(5, "WindowTitle", (RenderFragment)RenderWindowTitle);
            builder.AddAttribute(6, "WindowContent", (RenderFragment)RenderWindowContent);
            builder.AddAttribute(7, "WindowActions", (RenderFragment)RenderWindowActions);
            builder.CloseComponent();
        }

        private void RenderWindowTitle(RenderTreeBuilder builder)
        {
            // Produces a title of the form "<EditNote or AddNoteFor text> <StudentName>", with a
            // literal space between the two parts.
            builder.AddContent(0, _isEditMode ? Localizer["EditNote"] : Localizer["AddNoteFor"]);
            builder.AddContent(1, " ");
            builder.AddContent(2, StudentName);
        }

        private void RenderWindowContent(RenderTreeBuilder builder)
        {
            string placeholder = Localizer["EnterNoteText"];

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "popup-content");

            // Note text
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group");
            builder.OpenElement(4, "label");
            builder.AddContent(5, Localizer["NoteText"]);
            builder.AddContent(6, ":");
            builder.CloseElement();
            builder.OpenComponent<TelerikTextArea>(7);
            builder.AddAttribute(8, "Rows", 6);
            builder.AddAttribute(9, "Placeholder", placeholder);
            builder.AddAttribute(10, "Class", "full-width");
            builder.AddAttribute(11, "Value", noteText);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => noteText = value));
            // ValueExpression accompanies Value and ValueChanged so the Telerik input has the
            // expression for the bound noteText field.
            builder.AddAttribute(13, "ValueExpression", (Expression<Func<string>>)(() => noteText));
            builder.CloseComponent();
            builder.CloseElement();

            // Counselor-only checkbox
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "form-group");
            builder.OpenElement(16, "label");
            builder.OpenComponent<TelerikCheckBox<bool>>(17);
            builder.AddAttribute(18, "Value", _isVisibleOnlyForCounselor);
            // Routed through a handler rather than a simple setter, because checking this box must
            // also clear and lock the student-visibility box.
            builder.AddAttribute(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, HandleCounselorVisibleCheck));
            builder.CloseComponent();
            builder.AddContent(20, " ");
            builder.AddContent(21, Localizer["IsVisibleOnlyForCounselor"]);
            builder.CloseElement();
            builder.CloseElement();

            // Visible-for-student checkbox
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "form-group");
            builder.OpenElement(24, "label");
            builder.OpenComponent<TelerikCheckBox<bool>>(25);
            builder.AddAttribute(26, "Value", _isVisibleForStudent);
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _isVisibleForStudent = value));
            // Locked while counselor-only is checked, so the user cannot make a counselor note
            // visible to the student.
            builder.AddAttribute(28, "Enabled", _isVisibleForStudentEnabled);
            builder.CloseComponent();
            builder.AddContent(29, " ");
            builder.AddContent(30, Localizer["VisibleForStudent"]);
            builder.CloseElement();
            builder.CloseElement();

            // Save button
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "form-group");
            builder.OpenComponent<TelerikButton>(33);
            builder.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
            builder.AddAttribute(35, "ThemeColor", "primary");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, _isEditMode ? Localizer["UpdateNote"] : Localizer["Save"]);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderWindowActions(RenderTreeBuilder builder)
        {
            string closeTitle = Localizer["Close"];

            builder.OpenComponent<WindowAction>(0);
            builder.AddAttribute(1, "Name", "Close");
            builder.AddAttribute(2, "Title", closeTitle);
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.CloseComponent();
        }

        protected override void OnParametersSet()
        {
            // Check if we're in edit mode
            if (IsVisible && EditingNote != null)
            {
                _isEditMode = true;
                // Pre-fill with existing note data
                noteText = EditingNote.text;
                _isVisibleForStudent = EditingNote.isVisibleForStudent;
                _isVisibleOnlyForCounselor = EditingNote.notetype == NoteType.Counselor;
                _isVisibleForStudentEnabled = !_isVisibleOnlyForCounselor;
            }
            else if (IsVisible && EditingNote == null)
            {
                _isEditMode = false;
            }
        }

        async Task HandleSave()
        {
            // Blank or whitespace-only text stops the save with a warning, and the popup stays
            // open so the user can correct it.
            if (string.IsNullOrWhiteSpace(noteText))
            {
                Notify.ShowWarningNotification(Localizer["PleaseEnterNoteText"]);
                return;
            }

            try
            {
                var noteTypeToUse = _isVisibleOnlyForCounselor ? NoteType.Counselor : NoteType.Teacher;
                // A counselor note is always saved as not visible to the student. For example,
                // counselor-only and visible-for-student both true gives NoteType.Counselor with
                // visibility false.
                var effectiveVisibility = noteTypeToUse == NoteType.Counselor ? false : _isVisibleForStudent;

                // Both checks are required: edit mode needs a note to update, and without one the
                // code falls through to creating a new note.
                if (_isEditMode && EditingNote != null)
                {
                    // Edit mode - update existing note
                    await Api.UpdateNoteAsync(
                        EditingNote.ID,
                        EditingNote.SLI_ID,
                        noteText,
                        noteTypeToUse,
                        effectiveVisibility,
                        EditingNote.UserGroup ?? ""
                    );

                    // Update local object
                    EditingNote.notetype = noteTypeToUse;
                    EditingNote.text = noteText;
                    EditingNote.isVisibleForStudent = effectiveVisibility;
                    EditingNote.UserGroup = EditingNote.UserGroup ?? "";

                    Notify.ShowSuccessNotification(Localizer["EditNoteSuccess"]);
                    await ClosePopup();
                }
                else
                {
                    // Add mode - create new note
                    int noteId = await Api.AddNoteAsync(
                        StudentSliId,
                        noteText,
                        noteTypeToUse,
                        effectiveVisibility
                    );

                    // Create new note object and add to list
                    var newNote = new NewNote
                    {
                        ID = noteId,
                        text = noteText,
                        owner = UserAccess.UserVariablesObject.UserName,
                        ownerdomain = UserAccess.UserVariablesObject.Domain,
                        fullname = $"{UserAccess.UserVariablesObject.FirstName} {UserAccess.UserVariablesObject.LastName}",
                        SLI_ID = StudentSliId,
                        notetype = noteTypeToUse,
                        UserGroup = "0",
                        isVisibleForStudent = effectiveVisibility,
                        notedate = DateTime.Now,
                        editable = UserAccess.UserAccessLevel != AccessLevel.ViewAndPrintOnly
                    };

                    Notes.Add(newNote);

                    Notify.ShowSuccessNotification(Localizer["NoteAddedSuccessfully"]);
                    await ClosePopup();
                }
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorAddingNote"], ex);
            }
        }

        private void HandleCounselorVisibleCheck(bool val)
        {
            _isVisibleOnlyForCounselor = val;
            // When counselor-only is selected, disable visible-for-student and uncheck it
            if (_isVisibleOnlyForCounselor && _isVisibleForStudent)
            {
                _isVisibleForStudent = false;
            }
            _isVisibleForStudentEnabled = !_isVisibleOnlyForCounselor;
        }

        async Task HandleCancel()
        {
            await ClosePopup();
        }

        async Task OnVisibleChanged(bool visible)
        {
            // Acts only on a change from open to closed while this component still thinks it is
            // open, so an extra false event does not close it twice.
            if (!visible && IsVisible)
            {
                await ClosePopup();
            }
        }

        async Task ClosePopup()
        {
            // Hides the popup locally first, then tells the parent through IsVisibleChanged so a
            // two-way binding on IsVisible stays in step. After that it clears the note text,
            // student visibility and edit mode so the next opening starts from a fresh add form.
            IsVisible = false;
            await IsVisibleChanged.InvokeAsync(false);
            noteText = null;
            _isVisibleForStudent = false;
            _isEditMode = false;
        }
    }
}
