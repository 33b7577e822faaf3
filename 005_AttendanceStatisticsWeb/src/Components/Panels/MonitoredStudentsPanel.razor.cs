/*
 * Lists the students the user monitors for the interval selected in StateManager, in a
 * StudentAbsenceGrid inside a collapsible Panel. A header drop-down switches between two views:
 * option 0 shows the grid's calculation columns and option 1 hides them. Options are built before
 * the first load, and every later state change reloads the list. A version counter discards
 * responses that a newer load has overtaken.
 */
using System.Linq.Expressions;
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;
using ELDANOR.Data.Models.Absence;

namespace AttendanceStatistics.Web.Components.Panels;

public class MonitoredStudentsPanel : ComponentBase, IDisposable
{
    [Inject] private TranslationService Localizer { get; set; } = null!;
    [Inject] private NotificationManager Notify { get; set; } = null!;
    [Inject] private StateManager State { get; set; } = null!;
    [Inject] private AbsenceApiService Api { get; set; } = null!;

    [Parameter] public bool Pageable { get; set; } = false;

    /// <summary>
    /// This is the value bound to the drop-down; 0 means the calculation columns are shown.
    /// </summary>
    private int _selectedOption = 0;
    /// <summary>
    /// OnOptionChanged compares against this to skip re-renders when the selection did not actually
    /// change.
    /// </summary>
    private int _previousSelectedOption = 0;

    private List<Option> Options { get; set; } = new();
    /// <summary>
    /// It starts as an empty list, never null, so IsEmpty can use Count without a null check.
    /// </summary>
    private List<AbsenceData> monitoredStudents { get; set; } = new();
    private bool isLoading = false;
    private int _loadVersion = 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Panel>(0);
        builder.AddComponentParameter(1, "Title", Localizer["StudentsYouMonitor"]);
        builder.AddComponentParameter(2, "Icon", "bi bi-eye");
        builder.AddComponentParameter(3, "IsLoading", isLoading);
        builder.AddComponentParameter(4, "IsEmpty", monitoredStudents.Count == 0);
        builder.AddComponentParameter(5, "EmptyMessage", Localizer["NoMonitoredStudents"]);
        builder.AddComponentParameter(6, "IsCollapsible", true);
        builder.AddComponentParameter(7, "PersistKey", "overview-monitored-students");
        builder.AddAttribute(8, "HeaderActions", (RenderFragment)(header =>
        {
            header.OpenElement(9, "div");
            header.AddAttribute(10, "class", "ph-control");
            header.OpenComponent<TelerikDropDownList<Option, int>>(11);
            header.AddComponentParameter(12, "Data", Options);
            header.AddComponentParameter(13, "ValueField", "Value");
            header.AddComponentParameter(14, "TextField", "Text");
            header.AddComponentParameter(15, "Width", "200px");
            header.AddComponentParameter(16, "Id", "monitored-students-dropdown");
            // OnChange goes to OnOptionChanged, while ValueChanged below only keeps
            // _selectedOption in sync with the two-way binding.
            header.AddComponentParameter(17, "OnChange", EventCallback.Factory.Create<object>(this, OnOptionChanged));
            header.AddComponentParameter(18, "Value", _selectedOption);
            header.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { _selectedOption = value; }));
            header.AddComponentParameter(20, "ValueExpression", (Expression<Func<int>>)(() => _selectedOption));
            // The selected value and each list item use the same layout: the text in bold, then
            // the description under it.
            header.AddAttribute(21, "ValueTemplate", (RenderFragment<Option>)(item => selected =>
            {
                selected.OpenElement(22, "div");
                selected.OpenElement(23, "div");
                selected.AddAttribute(24, "style", "font-weight: bold;");
                selected.AddContent(25, item.Text);
                selected.CloseElement();
                selected.AddMarkupContent(26, "\n                        ");
                selected.AddContent(27, item.Description);
                selected.CloseElement();
            }));
            header.AddAttribute(28, "ItemTemplate", (RenderFragment<Option>)(item => row =>
            {
                row.OpenElement(29, "div");
                row.OpenElement(30, "div");
                row.AddAttribute(31, "style", "font-weight: bold;");
                row.AddContent(32, item.Text);
                row.CloseElement();
                row.AddMarkupContent(33, "\n                        ");
                row.AddContent(34, item.Description);
                row.CloseElement();
            }));
            header.CloseComponent();
            header.CloseElement();
        }));
        builder.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<StudentAbsenceGrid>(36);
            // The cast gives the list the collection type declared by the grid's Items parameter.
            content.AddComponentParameter(37, "Items", (IReadOnlyCollection<AbsenceData>)monitoredStudents);
            content.AddComponentParameter(38, "ShowActiveOnActivity", false);
            // Only option 0 turns on the calculation columns.
            content.AddComponentParameter(39, "ShowCalculationColumns", _selectedOption == 0);
            content.AddComponentParameter(40, "Pageable", Pageable);
            content.AddComponentParameter(41, "Height", "350px");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Options must exist before the first render of the drop-down. Their Value numbers must
        // match the checks on _selectedOption.
        Options = new List<Option>
        {
            new() { Value = 0, Text = Localizer["ShowCalculations"], Description = Localizer["ShowingAllColumns"] },
            new() { Value = 1, Text = Localizer["ShowAbsence"], Description = Localizer["ShowAbsenceOnly"] }
        };

        State.OnChange += HandleStateChange;
        HandleStateChange();
    }

    /// <summary>
    /// It is a row of the drop-down data. Value is the int bound to _selectedOption, and Text and
    /// Description feed the templates.
    /// </summary>
    private class Option
    {
        public int Value { get; set; }
        public string Text { get; set; } = "";
        public string Description { get; set; } = "";
    }

    public void Dispose()
    {
        State.OnChange -= HandleStateChange;
    }

    private async void HandleStateChange()
    {
        // InvokeAsync moves the reload onto the component's dispatcher, because OnChange may fire
        // from outside the render context.
        await InvokeAsync(LoadData);
    }

    private async Task LoadData()
    {
        // Example: if two state changes arrive back to back, the first load gets 1 and the second
        // gets 2, and only load 2 may store its result.
        var version = ++_loadVersion;
        isLoading = true;

        try
        {
            var interval = State.GetSelectedIntervalOrDefault();
            var result = await Api.GetMonitoredStudentsAsync(interval.FromDate, interval.ToDate);
            // A stale response is dropped, so an earlier slow call cannot overwrite newer data.
            if (version == _loadVersion)
                monitoredStudents = result;
        }
        catch (Exception ex)
        {
            // On failure, the previously loaded students stay displayed.
            Notify.ShowErrorNotification(Localizer["ErrorLoadingData"], ex);
        }
        finally
        {
            // Only the newest load clears the spinner and renders, so a stale load leaves the
            // spinner for the one still running.
            if (version == _loadVersion)
            {
                isLoading = false;
                StateHasChanged();
            }
        }
    }

    private async void OnOptionChanged(object value)
    {
        // value arrives boxed as an int, the drop-down's value type. When it equals the last
        // applied option, nothing is re-rendered.
        if ((int)value == _previousSelectedOption)
            return;

        _selectedOption = (int)value;
        _previousSelectedOption = _selectedOption;
        StateHasChanged();
    }
}
