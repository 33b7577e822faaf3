/*
 * Shows a student's notes in a collapsible panel holding a Telerik grid, with a popup for adding
 * or editing notes and a dialog that confirms deletion. Notes load from the API for the interval
 * the shared StateManager holds under "Global". They reload whenever that state changes or
 * parameters are set. A student-facing endpoint is used when IsInStudentContext is set, and
 * student-level users get no add button. Deletion takes two steps: PromptDeleteNote records the
 * row and opens the dialog, and HandleDeleteConfirmed calls the API and then drops the row from
 * the local list.
 */
using AttendanceStatistics.Web.Components.Dialogs;
using AttendanceStatistics.Web.Components.Popups;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Extensions;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Grid;
using ELDANOR.Common.Absence;
using ELDANOR.Data.Models.Absence;
using Student = AttendanceStatistics.Web.Models.Student;

namespace AttendanceStatistics.Web.Components.Panels
{
    /// <summary>
    /// Implements IDisposable so the handler added to State.OnChange during initialization is
    /// removed when the component leaves the render tree.
    /// </summary>
    public class StudentNotesPanel : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a valueless attribute to every element this component builds itself, so styles
        /// scoped to that attribute reach them.
        /// </summary>
        private const string CssScope = "b-fweokvnzq0";

        [Inject] private TranslationService Localizer { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private NotificationManager Notify { get; set; } = null!;
        [Inject] private UserAccessManager UserAccess { get; set; } = null!;
        [Inject] private StateManager State { get; set; } = null!;
        [Inject] private AbsenceApiService Api { get; set; } = null!;

        // Parameters
        [Parameter] public Student Student { get; set; }
        [Parameter] public bool IsCollapsible { get; set; } = false;
        [Parameter] public bool IsInStudentContext { get; set; } = false;
        [Parameter] public bool ShowVisibleForCounselor { get; set; } = true;
        [Parameter] public bool ShowVisibleFor { get; set; } = true;

        // Properties
        private List<NewNote> Notes { get; set; } = new();

        /// <summary>
        /// Starts true. OnInitializedAsync clears it for student-level users, and
        /// RenderHeaderActions then renders nothing.
        /// </summary>
        private bool AddNote = true;
        private bool IsLoading { get; set; }

        // Delete State
        private bool _showDeleteConfirm;
        /// <summary>
        /// Label shown in the confirm dialog: the note text cut to 50 characters.
        /// HandleDeleteConfirmed resets it to null.
        /// </summary>
        private string _deleteEntityName;
        /// <summary>
        /// The row instance taken from Notes, so that List.Remove can find it after a successful
        /// delete.
        /// </summary>
        private NewNote _noteToDelete;

        /// <summary>
        /// Hand-written render tree. Each sequence number is a fixed literal per call site because
        /// Blazor's diff matches frames by it, so the numbers must not be computed or reordered
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Panel>(0);
            builder.AddComponentParameter(1, "Title", Localizer["StudentNotes"]);
            // A null or empty list both count as empty, so the panel shows the NoNotesFound
            // message instead of the grid.
            builder.AddComponentParameter(2, "IsEmpty", Notes == null || !Notes.Any());
            builder.AddComponentParameter(3, "EmptyMessage", Localizer["NoNotesFound"]);
            builder.AddComponentParameter(4, "IsCollapsible", true);
            builder.AddComponentParameter(5, "IsLoading", IsLoading);
            builder.AddComponentParameter(6, "PersistKey", "student-notes");
            // Header and body are passed as RenderFragment delegates, so they are built only when
            // Panel renders those slots, into their own builders.
            builder.AddComponentParameter(7, "HeaderActions", (RenderFragment)RenderHeaderActions);
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)RenderNotesGrid);
            builder.CloseComponent();

            // The popup needs the student's CurrentSLI_ID and DisplayName, so it is rendered only
            // once a Student is set.
            if (Student != null)
            {
                builder.OpenComponent<NotePopup>(92);
                builder.AddComponentParameter(93, "Student", Student);
                builder.AddComponentParameter(94, "StudentSliId", Student.CurrentSLI_ID);
                builder.AddComponentParameter(95, "StudentName", Student.DisplayName);
                builder.AddComponentParameter(96, "Notes", Notes);
                builder.AddComponentParameter(97, "EditingNote", _editingNote);
                builder.AddComponentParameter(98, "IsVisible", notePopupVisible);
                // Writes the popup's visibility back into notePopupVisible. Because the callback
                // is created with this as receiver, this component re-renders after it runs.
                builder.AddComponentParameter(99, "IsVisibleChanged", EventCallback.Factory.Create<bool>(this, value => notePopupVisible = value));
                builder.CloseComponent();
            }

            builder.OpenComponent<ConfirmDeleteDialog>(100);
            builder.AddComponentParameter(101, "EntityName", _deleteEntityName);
            // Confirmation runs HandleDeleteConfirmed, which reads the note stored by
            // PromptDeleteNote.
            builder.AddComponentParameter(102, "OnConfirm", EventCallback.Factory.Create(this, HandleDeleteConfirmed));
            builder.AddComponentParameter(103, "Visible", _showDeleteConfirm);
            builder.AddComponentParameter(104, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _showDeleteConfirm = value));
            builder.CloseComponent();
        }

        private void RenderHeaderActions(RenderTreeBuilder builder)
        {
            // No button for student-level users; the header slot stays empty.
            if (!AddNote)
                return;

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "btn-add-note k-button k-button-solid k-button-solid-primary");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAddNote));
            builder.AddAttribute(11, CssScope);
            builder.AddMarkupContent(12, "<span class=\"bi bi-plus\" " + CssScope + "></span> ");
            builder.AddContent(13, Localizer["AddNote"]);
            builder.CloseElement();
        }

        private void RenderNotesGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikGrid<NewNote>>(15);
            // Rows are handed to the grid newest first by notedate. A null list passes null
            // through. The grid's own sorting can still reorder them.
            builder.AddComponentParameter(16, "Data", Notes?.OrderByDescending(n => n.notedate));
            builder.AddComponentParameter(17, "Height", "350px");
            builder.AddComponentParameter(18, "Pageable", true);
            builder.AddComponentParameter(19, "PageSize", 10);
            builder.AddComponentParameter(20, "Sortable", true);
            builder.AddComponentParameter(21, "Groupable", false);
            builder.AddComponentParameter(22, "FilterMode", GridFilterMode.FilterMenu);
            builder.AddComponentParameter(23, "GridColumns", (RenderFragment)RenderGridColumns);
            builder.CloseComponent();
        }

        private void RenderGridColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridColumn>(24);
            builder.AddComponentParameter(25, "Field", "text");
            builder.AddComponentParameter(26, "Title", Localizer["Note"]);
            // Grid templates receive the row as object, so it is cast back to NewNote with as.
            builder.AddComponentParameter(27, "Template", (RenderFragment<object>)(context => cell => RenderNoteCell(cell, context as NewNote)));
            builder.CloseComponent();
            builder.AddMarkupContent(46, "\n\n                ");

            builder.OpenComponent<GridColumn>(47);
            builder.AddComponentParameter(48, "Field", "notedate");
            builder.AddComponentParameter(49, "Title", Localizer["Date"]);
            builder.AddComponentParameter(50, "Width", "120px");
            builder.AddComponentParameter(51, "Template", (RenderFragment<object>)(context => cell =>
            {
                var note = context as NewNote;
                cell.OpenElement(52, "span");
                cell.AddAttribute(53, CssScope);
                // Day and month are written as two digits and the year as four, separated by
                // hyphens. A null row gives empty content.
                cell.AddContent(54, note != null ? note.notedate.ToString("dd-MM-yyyy") : null);
                cell.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(55, "\n\n                ");

            builder.OpenComponent<GridColumn>(56);
            builder.AddComponentParameter(57, "Field", "owner");
            builder.AddComponentParameter(58, "Title", Localizer["Username"]);
            builder.AddComponentParameter(59, "Width", "120px");
            builder.CloseComponent();
            builder.AddMarkupContent(60, "\n\n                ");

            builder.OpenComponent<GridColumn>(61);
            builder.AddComponentParameter(62, "Field", "fullname");
            builder.AddComponentParameter(63, "Title", Localizer["Name"]);
            builder.AddComponentParameter(64, "Width", "120px");
            builder.CloseComponent();
            builder.AddMarkupContent(65, "\n\n                ");

            builder.OpenComponent<GridColumn>(66);
            builder.AddComponentParameter(67, "Field", "isVisibleForStudent");
            builder.AddComponentParameter(68, "Title", Localizer["VisibleForUser"]);
            // Hidden when the panel is shown in the student's own context. The cast is needed
            // because the column's Visible parameter is nullable.
            builder.AddComponentParameter(69, "Visible", (bool?)!IsInStudentContext);
            builder.AddComponentParameter(70, "Width", "150px");
            builder.AddComponentParameter(71, "Template", (RenderFragment<object>)(context => cell =>
            {
                var note = context as NewNote;
                cell.OpenElement(72, "span");
                cell.AddAttribute(73, CssScope);
                // Shows the localized Yes or No text for the flag.
                cell.AddContent(74, note.isVisibleForStudent ? Localizer["Yes"] : Localizer["No"]);
                cell.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(75, "\n\n                ");

            builder.OpenComponent<GridColumn>(76);
            // Column holding the edit and delete buttons. It is hidden in student context and has
            // no Field, since it shows only buttons.
            builder.AddComponentParameter(77, "Visible", (bool?)!IsInStudentContext);
            builder.AddComponentParameter(78, "Width", "90px");
            builder.AddComponentParameter(79, "Template", (RenderFragment<object>)(context => cell => RenderActionsCell(cell, context as NewNote)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders an icon with id target-{ID}, which the tooltip finds by CSS id selector,
        /// followed by the note text. Each note ID therefore has to be unique on the page, or a
        /// tooltip attaches to another row's icon. The tooltip repeats the full text, which helps
        /// when the cell is narrow.
        /// </summary>
        private void RenderNoteCell(RenderTreeBuilder builder, NewNote note)
        {
            builder.OpenElement(28, "i");
            builder.AddAttribute(29, "class", "bi bi-sticky-fill text-warning note-icon");
            builder.AddAttribute(30, "id", $"target-{note.ID}");
            builder.AddAttribute(31, CssScope);
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n\n                        ");

            builder.OpenComponent<TelerikTooltip>(33);
            builder.AddComponentParameter(34, "TargetSelector", $"#target-{note.ID}");
            builder.AddComponentParameter(35, "Position", TooltipPosition.Right);
            builder.AddComponentParameter(36, "Width", "320px");
            builder.AddComponentParameter(37, "Template", (RenderFragment<TooltipTemplateContext>)(tooltipContext => tip =>
            {
                tip.OpenElement(38, "span");
                tip.AddAttribute(39, CssScope);
                tip.AddContent(40, note.text);
                tip.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(41, "\n                        ");
            // Non-breaking space separating the icon from the inline text.
            builder.AddMarkupContent(42, "<span " + CssScope + ">&nbsp;</span>\n                        ");
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, CssScope);
            builder.AddContent(45, note.text);
            builder.CloseElement();
        }

        /// <summary>
        /// Rows whose editable flag is false get an empty cell. Each button's lambda captures its
        /// own row, so a click acts on that row's note.
        /// </summary>
        private void RenderActionsCell(RenderTreeBuilder builder, NewNote row)
        {
            if (!row.editable)
                return;

            builder.OpenElement(80, "button");
            builder.AddAttribute(81, "class", "btn-edit-note k-button k-button-flat");
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEditNote(row)));
            builder.AddAttribute(83, "title", Localizer["EditNote"]);
            builder.AddAttribute(84, CssScope);
            builder.AddMarkupContent(85, "<span class=\"bi bi-pencil\" " + CssScope + "></span>");
            builder.CloseElement();

            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "class", "btn-delete-note k-button k-button-flat");
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptDeleteNote(row)));
            builder.AddAttribute(89, "title", Localizer["Delete"]);
            builder.AddAttribute(90, CssScope);
            builder.AddMarkupContent(91, "<span class=\"bi bi-trash\" " + CssScope + "></span>");
            builder.CloseElement();
        }

        /// <summary>
        /// Settles the access level before the first load, so AddNote is already correct on the
        /// first render. OnParametersSet runs right after this and calls HandleStateChange again.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (UserAccess.UserAccessLevel == AccessLevel.Student)
            {
                AddNote = false;
            }
            State.OnChange += HandleStateChange;
            HandleStateChange();
        }

        /// <summary>
        /// Unsubscribing stops StateManager from keeping a reference to this component and from
        /// calling into it after removal.
        /// </summary>
        public void Dispose()
        {
            State.OnChange -= HandleStateChange;
        }

        protected override void OnParametersSet()
        {
            // Reloads whenever the parent passes parameters, for example a different Student.
            HandleStateChange();
        }

        /// <summary>
        /// Does nothing until a Student is set. LoadData's task is not awaited here, so this
        /// returns at LoadData's first await and loading continues on its own.
        /// </summary>
        private async void HandleStateChange()
        {
            if (Student == null)
                return;

            LoadData();
        }

        /// <summary>
        /// Fetches notes for the student's login between the selected interval's FromDate and
        /// ToDate and replaces Notes with the result. Failures are reported through notifications
        /// rather than thrown, so callers never see them.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                // Get filter values
                var Interval = State.GetSelectedIntervalOrDefault("Global");

                // Rendering here shows the panel's loading state before the request is awaited.
                IsLoading = true;
                StateHasChanged();

                // Student context uses the student-facing endpoint; the staff view uses
                // GetStudentNotesAsync. Both take the same login and interval bounds.
                if (IsInStudentContext)
                {
                    Notes = await Api.GetStudentNotesForStudents(Student.CurrentStudentLogin, Interval.FromDate, Interval.ToDate);
                }
                else
                {
                    Notes = await Api.GetStudentNotesAsync(Student.CurrentStudentLogin, Interval.FromDate, Interval.ToDate);
                }

                IsLoading = false;
                StateHasChanged();
            }
            catch (UnauthorizedAccessException)
            {
                // Caught before the general clause because it is more specific. It shows the
                // localized message without exception details.
                Notify.ShowErrorNotification(Localizer["UnauthorizedAccess"]);
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorLoadingOverview"], ex);
            }
            finally
            {
                // Runs on success and on failure, so the loading state is always cleared. On
                // failure Notes keeps whatever the previous load set.
                IsLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Passed to NotePopup as EditingNote. HandleAddNote sets it to null and HandleEditNote
        /// sets it to the chosen row.
        /// </summary>
        private NewNote _editingNote;
        private bool notePopupVisible = false;

        /// <summary>
        /// Clears any previous edit target before showing the popup, so it does not open with the
        /// last edited note.
        /// </summary>
        private async Task HandleAddNote()
        {
            _editingNote = null;
            notePopupVisible = true;
        }

        private async Task HandleEditNote(NewNote note)
        {
            _editingNote = note;
            notePopupVisible = true;
        }

        /// <summary>
        /// Example: a 80-character text becomes its first 50 characters plus "...", 53 characters
        /// in all. Texts of 50 characters or fewer are shown whole. Null text stays null, because
        /// the null-conditional length comparison is false.
        /// </summary>
        private void PromptDeleteNote(NewNote note)
        {
            _noteToDelete = note;
            _deleteEntityName = note.text?.Length > 50 ? note.text.Substring(0, 50) + "..." : note.text;
            _showDeleteConfirm = true;
        }

        /// <summary>
        /// Returns at once if no note was stored. On success the row is removed from the local list
        /// instead of reloading, so the grid updates without a new request. On failure the row
        /// stays and an error is shown. In both cases the stored note and label are cleared
        /// afterwards.
        /// </summary>
        private async Task HandleDeleteConfirmed()
        {
            if (_noteToDelete == null) return;

            try
            {
                // Deletes by the note's ID, the fixed type name "AbsenceNote" and the note's
                // SLI_ID.
                await Api.DeleteNoteAsync(_noteToDelete.ID, "AbsenceNote", _noteToDelete.SLI_ID);
                // The localized word for "Note" is inserted into the DeletedSuccessfully
                // template's placeholder.
                Notify.ShowSuccessNotification(string.Format(Localizer["DeletedSuccessfully"], Localizer["Note"]));
                Notes.Remove(_noteToDelete);
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Notify.ShowErrorNotification(Localizer["ErrorDeletingNote"], ex);
            }

            _noteToDelete = null;
            _deleteEntityName = null;
        }
    }
}
