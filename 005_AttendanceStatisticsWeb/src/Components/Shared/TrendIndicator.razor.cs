using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Components.Shared;

/// <summary>
/// Displays a trend indicator (up/down/stable arrow) based on absence percentage
/// </summary>
public partial class TrendIndicator : ComponentBase
{
    /// <summary>Trend direction: Up, Down, or Stable</summary>
    [Parameter] public TrendType TrendDirection { get; set; } = TrendType.None;

    /// <summary>Optional percentage change value</summary>
    [Parameter] public double? ChangeAmount { get; set; }

    [Inject] private Localization.TranslationService Localizer { get; set; } = null!;

    /// <summary>
    /// None is the parameter default and renders no arrow, CSS class or tooltip.
    /// </summary>
    public enum TrendType
    {
        None,
        Up,
        Stable,
        Down
    }

    /// <summary>
    /// Calculates trend direction from absence percentage
    /// </summary>
    public static TrendType CalculateTrend(decimal AbsencePercent, int Trend)
    {
        // A trend above the percentage is Up, below is Down. Stable needs exact equality, so only
        // whole percentages can match: 12.0 vs 12 is Stable, 12.5 vs 12 is Down, 12.5 vs 13 is Up.
        if(Trend > AbsencePercent)
            return TrendType.Up;
        else if(Trend < AbsencePercent)
            return TrendType.Down;
        else
            return TrendType.Stable;
    }

    private string GetArrow()
    {
        return TrendDirection switch
        {
            TrendType.Up => "▲",     // Triangle pointing up
            TrendType.Stable => "▶", // Triangle pointing right
            TrendType.Down => "▼",   // Triangle pointing down
            _ => ""
        };
    }

    private string GetCssClass()
    {
        return TrendDirection switch
        {
            TrendType.Up => "trend-up",
            TrendType.Stable => "trend-stable",
            TrendType.Down => "trend-down",
            _ => ""
        };
    }

    private string GetTooltip()
    {
        // Only Up adds "+"; for Down any sign comes from ChangeAmount itself. F1 keeps one
        // decimal, so 3.14 shows as "+3.1%". Stable ignores ChangeAmount.
        return TrendDirection switch
        {
            TrendType.Up => ChangeAmount != null ? $"{Localizer["TrendIncreasing"]} (+{ChangeAmount:F1}%)" : Localizer["TrendIncreasing"],
            TrendType.Stable => Localizer["TrendStable"],
            TrendType.Down => ChangeAmount != null ? $"{Localizer["TrendDecreasing"]} ({ChangeAmount:F1}%)" : Localizer["TrendDecreasing"],
            _ => ""
        };
    }
}
