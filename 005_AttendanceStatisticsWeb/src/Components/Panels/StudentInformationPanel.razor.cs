/*
 * Renders a collapsible panel of one student's details, built by hand in BuildRenderTree rather
 * than from markup. The outer Panel receives BuildPanelContent as its child content, which lays
 * out a left column of sections (personal, address, education, guardians, company, timetable link)
 * and an optional right column of municipality data. Shared helpers emit the section wrappers and
 * label/value items with fixed sequence numbers, so each call site owns a separate numeric block.
 * The caller's access level and the ShowCPR parameter decide which personal and education fields
 * appear, and municipality edits are passed back to the parent through OnMunicipalityEditClick.
 */
using AttendanceStatistics.Web.Components.Shared;
using AttendanceStatistics.Web.Localization;
using AttendanceStatistics.Web.Managers;
using AttendanceStatistics.Web.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ELDANOR.Common.Absence;

namespace AttendanceStatistics.Web.Components.Panels;

/// <summary>
/// Panel component displaying student information details.
/// Includes personal, contact, education, guardian, company, and municipality data.
/// </summary>
public class StudentInformationPanel : ComponentBase
{
    /// <summary>
    /// Custom format used for every date in the panel; the slash is the culture's date separator,
    /// so the rendered separator follows the current culture.
    /// </summary>
    private const string DateFormat = "dd/MM/yyyy";

    /// <summary>
    /// Resolves the label and title keys used throughout the render methods.
    /// </summary>
    [Inject]
    private TranslationService Localizer { get; set; } = default!;

    /// <summary>
    /// Read on each render to decide whether age and education details are hidden for
    /// limited-access users.
    /// </summary>
    [Inject]
    private UserAccessManager UserAccess { get; set; } = default!;

    /// <summary>
    /// The student to display; when null the panel shows its empty message and BuildPanelContent
    /// emits nothing.
    /// </summary>
    [Parameter]
    public Student? Student { get; set; }

    /// <summary>
    /// Only when true, and the student has a non-blank SSN, is the SSN row rendered.
    /// </summary>
    [Parameter]
    public bool ShowCPR { get; set; }

    /// <summary>
    /// The edit button in the municipality section is rendered only when the parent has bound this
    /// callback.
    /// </summary>
    [Parameter]
    public EventCallback OnMunicipalityEditClick { get; set; }

    /// <summary>
    /// Checks if municipality data is available for display.
    /// </summary>
    private bool _hasMunicipalityData =>
        Student != null && (
            !string.IsNullOrWhiteSpace(Student.InternshipCategoryCode) ||
            Student.SearchableCV.HasValue ||
            Student.IndependentUseOfJobLog.HasValue);

    /// <summary>
    /// Hands the body to the shared Panel as a RenderFragment, so BuildPanelContent runs when Panel
    /// renders its child content, not here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Panel>(0);
        builder.AddComponentParameter(1, "Title", Localizer["StudentInformation"]);
        builder.AddComponentParameter(2, "Icon", "bi bi-person-fill");
        builder.AddComponentParameter(3, "IsEmpty", Student == null);
        builder.AddComponentParameter(4, "EmptyMessage", Localizer["NoDataAvailable"]);
        builder.AddComponentParameter(5, "IsCollapsible", true);
        builder.AddComponentParameter(6, "PersistKey", "student-information");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildPanelContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the two-column content of the panel.
    /// </summary>
    private void BuildPanelContent(RenderTreeBuilder builder)
    {
        // Copied to a local so the lambdas and checks below all see one instance, and checked
        // again because Panel may still invoke the child content.
        var student = Student;
        if (student == null)
        {
            return;
        }

        // Limited access hides Age, Over18 and the whole education section; all other sections are
        // unaffected.
        var isLimitedAccess = UserAccess.UserAccessLevel == AccessLevel.Limited;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "info-two-column");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "info-column-left");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "student-info-container");

        // Personal information
        OpenSection(builder, 100, "bi bi-person-fill", "PersonalInfo");
        AddInfoItem(builder, 110, "Name", student.DisplayName);
        if (student.Birthday.HasValue)
        {
            AddInfoItem(builder, 111, "Birthday", student.Birthday.Value.ToString(DateFormat));
        }
        if (!isLimitedAccess)
        {
            AddInfoItem(builder, 112, "Age", student.Age?.ToString());
            // If Age is null the lifted comparison is false, so the row reads No rather than being
            // left out.
            AddInfoItem(builder, 113, "Over18", student.Age >= 18 ? Localizer["Yes"] : Localizer["No"]);
        }
        if (ShowCPR && !string.IsNullOrWhiteSpace(student.SSN))
        {
            AddInfoItem(builder, 114, "SSN", student.SSN);
        }
        if (!string.IsNullOrWhiteSpace(student.Mobile))
        {
            AddInfoItem(builder, 115, "Mobile", student.Mobile);
        }
        if (!string.IsNullOrWhiteSpace(student.Phone))
        {
            AddInfoItem(builder, 116, "Phone", student.Phone);
        }
        if (!string.IsNullOrWhiteSpace(student.Email))
        {
            // The value is a fragment rather than text, so the address renders as a mailto link.
            AddInfoItem(builder, 117, "Email", MailLink(student.Email));
        }
        CloseSection(builder);

        // Address
        if (!string.IsNullOrWhiteSpace(student.Address) || !string.IsNullOrWhiteSpace(student.Zipcode) || !string.IsNullOrWhiteSpace(student.City))
        {
            OpenSection(builder, 200, "bi bi-geo-alt-fill", "Address");
            if (!string.IsNullOrWhiteSpace(student.Address))
            {
                AddInfoItem(builder, 210, "Street", student.Address);
            }
            if (!string.IsNullOrWhiteSpace(student.Zipcode))
            {
                AddInfoItem(builder, 211, "ZipCode", student.Zipcode);
            }
            if (!string.IsNullOrWhiteSpace(student.City))
            {
                AddInfoItem(builder, 212, "City", student.City);
            }
            CloseSection(builder);
        }

        // Education
        if (!isLimitedAccess)
        {
            OpenSection(builder, 300, "bi bi-mortarboard-fill", "EducationInfo");
            if (!string.IsNullOrWhiteSpace(student.Education))
            {
                AddInfoItem(builder, 310, "Education", student.Education, "info-item info-item-wide");
            }
            // A date equal to its type's default is treated as unset and its row is skipped.
            if (student.EducationStartDate != default)
            {
                AddInfoItem(builder, 311, "EducationStart", student.EducationStartDate.ToString(DateFormat));
            }
            if (student.EducationEndDate != default)
            {
                AddInfoItem(builder, 312, "EducationEnd", student.EducationEndDate.ToString(DateFormat));
            }
            if (student.SchoolPeriodStartDate != default)
            {
                AddInfoItem(builder, 313, "SchoolPeriodStart", student.SchoolPeriodStartDate.ToString(DateFormat));
            }
            if (student.SchoolPeriodEndDate != default)
            {
                AddInfoItem(builder, 314, "SchoolPeriodEnd", student.SchoolPeriodEndDate.ToString(DateFormat));
            }
            CloseSection(builder);
        }

        // Guardians
        if (student.GuardianFound)
        {
            // The section is gated by the GuardianFound flag, so it can appear with no rows if
            // both display names are blank; each phone row appears only under its guardian's name.
            OpenSection(builder, 400, "bi bi-people-fill", "GuardianInfo");
            if (!string.IsNullOrWhiteSpace(student.Guardian1_DisplayName))
            {
                AddInfoItem(builder, 410, "Guardian1", student.Guardian1_DisplayName);
                if (!string.IsNullOrWhiteSpace(student.Guardian1_Phone))
                {
                    AddInfoItem(builder, 411, "Phone", student.Guardian1_Phone);
                }
            }
            if (!string.IsNullOrWhiteSpace(student.Guardian2_DisplayName))
            {
                AddInfoItem(builder, 412, "Guardian2", student.Guardian2_DisplayName);
                if (!string.IsNullOrWhiteSpace(student.Guardian2_Phone))
                {
                    AddInfoItem(builder, 413, "Phone", student.Guardian2_Phone);
                }
            }
            CloseSection(builder);
        }

        // Company
        if (student.CompanyFound)
        {
            // Gated by CompanyFound, like guardians; individual fields are still checked for
            // blanks.
            OpenSection(builder, 500, "bi bi-building", "CompanyInfo");
            if (!string.IsNullOrWhiteSpace(student.CompanyName))
            {
                AddInfoItem(builder, 510, "CompanyName", student.CompanyName);
            }
            if (!string.IsNullOrWhiteSpace(student.CompanyContact_Displayname))
            {
                AddInfoItem(builder, 511, "ContactPerson", student.CompanyContact_Displayname);
            }
            if (!string.IsNullOrWhiteSpace(student.CompanyAddress))
            {
                // Multi-line value passed as a fragment: a street line, then, when zip or city is
                // non-blank, a line break followed by "zip city".
                AddInfoItem(builder, 512, "Address", content =>
                {
                    content.AddContent(0, student.CompanyAddress);
                    if (!string.IsNullOrWhiteSpace(student.CompanyZip) || !string.IsNullOrWhiteSpace(student.CompanyCity))
                    {
                        content.AddMarkupContent(1, "<br>");
                        content.AddContent(2, student.CompanyZip);
                        content.AddContent(3, " ");
                        content.AddContent(4, student.CompanyCity);
                    }
                });
            }
            if (!string.IsNullOrWhiteSpace(student.CompanyMobile))
            {
                AddInfoItem(builder, 513, "Phone", student.CompanyMobile);
            }
            if (!string.IsNullOrWhiteSpace(student.CompanyMail))
            {
                AddInfoItem(builder, 514, "Email", MailLink(student.CompanyMail));
            }
            CloseSection(builder);
        }

        // Actions
        builder.OpenElement(600, "div");
        builder.AddAttribute(601, "class", "student-actions");
        // Opens the timetable in a new tab; noopener and noreferrer keep the new page from
        // reaching this window or seeing its address as referrer.
        builder.OpenElement(602, "a");
        builder.AddAttribute(603, "href", GetTimeTableUrl());
        builder.AddAttribute(604, "target", "_blank");
        builder.AddAttribute(605, "rel", "noopener noreferrer");
        builder.AddAttribute(606, "class", "btn btn-primary");
        builder.AddMarkupContent(607, "<i class=\"bi bi-calendar-date\"></i> ");
        builder.AddContent(608, Localizer["ShowTimeTable"]);
        builder.CloseElement();
        builder.CloseElement();

        // Closes student-info-container and info-column-left, opened at sequences 76 and 74,
        // before the optional right column starts.
        builder.CloseElement();
        builder.CloseElement();

        // Municipality data
        if (_hasMunicipalityData)
        {
            builder.OpenElement(700, "div");
            builder.AddAttribute(701, "class", "info-column-right");
            builder.OpenElement(702, "div");
            builder.AddAttribute(703, "class", "municipality-section");

            // Overrides the default info-grid container class with municipality-content.
            OpenSection(builder, 710, "bi bi-bank", "ExtendedMunicipalityInfo", "municipality-content");
            if (!string.IsNullOrWhiteSpace(student.InternshipCategoryCode))
            {
                AddInfoItem(builder, 720, "InternshipCategoryCode", student.InternshipCategoryCode);
            }
            if (student.SearchableCV.HasValue)
            {
                // The nullable value is turned into a string and re-parsed, so it is shown in
                // DateFormat order, e.g. 5 March 2024 becomes 05/03/2024.
                AddInfoItem(builder, 721, "SearchableCV", FormatDateString(student.SearchableCV.ToString()));
            }
            if (student.IndependentUseOfJobLog.HasValue)
            {
                AddInfoItem(builder, 722, "IndependentJobLog", FormatDateString(student.IndependentUseOfJobLog.ToString()));
            }
            if (OnMunicipalityEditClick.HasDelegate)
            {
                builder.OpenElement(730, "div");
                builder.AddAttribute(731, "class", "municipality-actions");
                builder.OpenElement(732, "button");
                builder.AddAttribute(733, "class", "edit-dates-button");
                // Routes the click through HandleEditClick, which forwards it to the parent
                // callback.
                builder.AddAttribute(734, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleEditClick));
                builder.AddMarkupContent(735, "<i class=\"bi bi-pencil-square\"></i> ");
                builder.AddContent(736, Localizer["EditDates"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            CloseSection(builder);

            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes info-two-column, the outermost element opened at sequence 71.
        builder.CloseElement();
    }

    /// <summary>
    /// Opens an info section with an icon title and a content container.
    /// </summary>
    private void OpenSection(RenderTreeBuilder builder, int sequence, string iconClass, string titleKey, string contentClass = "info-grid")
    {
        // Uses sequence through sequence + 7, which is why callers number their items from
        // sequence + 10; leaves two divs open that CloseSection must close, so each call needs a
        // matching CloseSection.
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "info-section");
        builder.OpenElement(sequence + 2, "h5");
        builder.AddAttribute(sequence + 3, "class", "info-section-title");
        // Raw markup, so iconClass must be a fixed class string, not user data; every caller
        // passes a literal.
        builder.AddMarkupContent(sequence + 4, $"<i class=\"{iconClass}\"></i> ");
        builder.AddContent(sequence + 5, Localizer[titleKey]);
        builder.CloseElement();
        builder.OpenElement(sequence + 6, "div");
        builder.AddAttribute(sequence + 7, "class", contentClass);
    }

    /// <summary>
    /// Closes the content container and the section opened by OpenSection.
    /// </summary>
    private static void CloseSection(RenderTreeBuilder builder)
    {
        // First closes the content container, then the info-section div.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddInfoItem(RenderTreeBuilder builder, int sequence, string labelKey, string? value, string itemClass = "info-item")
    {
        // Wraps plain text in a fragment so both overloads share one layout; a null value yields
        // an empty value span.
        AddInfoItem(builder, sequence, labelKey, content => content.AddContent(0, value), itemClass);
    }

    /// <summary>
    /// Renders a label/value pair.
    /// </summary>
    private void AddInfoItem(RenderTreeBuilder builder, int sequence, string labelKey, RenderFragment value, string itemClass = "info-item")
    {
        // The region gives each item its own sequence space, so the inner numbers 0 to 8 can
        // repeat across items while the outer sequence keeps items apart for diffing.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", itemClass);
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "info-label");
        builder.AddContent(4, Localizer[labelKey]);
        builder.CloseElement();
        // Inserts a newline between label and value spans, so whitespace-sensitive layout or
        // copied text keeps them separated.
        builder.AddMarkupContent(5, "\n");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "info-value");
        builder.AddContent(8, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds the address as both link text and mailto target; callers pass only non-blank
    /// addresses.
    /// </summary>
    private static RenderFragment MailLink(string? address) => content =>
    {
        content.OpenElement(0, "a");
        content.AddAttribute(1, "href", "mailto:" + address);
        content.AddContent(2, address);
        content.CloseElement();
    };

    /// <summary>
    /// Formats a date string from C# DateTime.ToString() format to DD/MM/YYYY.
    /// </summary>
    private string FormatDateString(string? dateString)
    {
        // Blank input yields an empty string rather than a parse attempt.
        if (string.IsNullOrWhiteSpace(dateString))
        {
            return "";
        }

        // Parses with the current culture; on success reformats, e.g. "2024-03-05" becomes
        // 05/03/2024.
        if (DateTime.TryParse(dateString, out var parsedDate))
        {
            return parsedDate.ToString("dd/MM/yyyy");
        }

        // Unparseable text is shown unchanged rather than hidden.
        return dateString;
    }

    /// <summary>
    /// Constructs the timetable URL based on student data.
    /// </summary>
    private string GetTimeTableUrl()
    {
        // Both values are percent-encoded so spaces and ampersands cannot break the query string;
        // a display name "Ann Lee" becomes "Ann%20Lee", and a missing student gives empty values.
        var username = Uri.EscapeDataString(Student?.CurrentStudentLogin ?? "");
        var displayName = Uri.EscapeDataString(Student?.DisplayName ?? "");

        return $"/WebTimeTable/default.aspx?username={username}&searchscope=student&DisplayName={displayName}";
    }

    private async Task HandleEditClick()
    {
        // Checked again at click time, so clicking does nothing if the parent has unbound the
        // callback since render.
        if (OnMunicipalityEditClick.HasDelegate)
        {
            await OnMunicipalityEditClick.InvokeAsync();
        }
    }
}
