// Stand-in for Telerik UI for Blazor, written for ELDANOR (not Telerik's code): service registration, enums, the
// DialogFactory and the Telerik.DataSource types that 004_Consent and 005_AttendanceStatisticsWeb use.
using Telerik.Blazor.Components;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class TelerikServiceCollectionExtensions
    {
        /// <summary>Registers what the stand-in components need (the JS helper that the tooltip uses).</summary>
        public static IServiceCollection AddTelerikBlazor(this IServiceCollection services)
        {
            services.AddScoped<StandInJs>();
            return services;
        }
    }
}

namespace Telerik.Blazor
{
    public enum ButtonType { Button, Submit }
    public enum EditorEditMode { Iframe }
    public enum GridFilterMode { None, FilterMenu }
    public enum GridScrollMode { Scrollable, Virtual }
    public enum GridSelectionMode { None, Multiple }
    public enum GridAggregateType { Sum }
    public enum PagerInputType { Buttons, Input }
    public enum ColumnTextAlign { Center, Right }
    public enum TextAreaResizeMode { None, Vertical }
    public enum TooltipPosition { Bottom, Right }
    public enum RenderingMode { SVG }
    public enum ChartSeriesType { Line, ScatterLine, Bar, Column, Pie }
    public enum ChartLegendPosition { Bottom }
    public enum ChartCategoryAxisType { Date }
    public enum ChartCategoryAxisBaseUnit { Days }
    public enum ChartCategoryAxisItemType { Date }
    public enum ChartAxisBaseUnit { Days }
    public enum ChartSeriesMissingValues { Zero }
    public enum DashType { Solid, Dash }

    public static class ThemeConstants
    {
        public static class Loader
        {
            public static class Size
            {
                public const string Small = "sm";
            }
        }
    }

    /// <summary>Cascaded by TelerikRootComponent; shows an in-page confirm dialog.</summary>
    public class DialogFactory
    {
        private readonly TelerikRootComponent _root;
        internal DialogFactory(TelerikRootComponent root) => _root = root;
        public Task<bool> ConfirmAsync(string text, string title = null) => _root.Confirm(text, title);
    }
}

namespace Telerik.DataSource
{
    public enum ListSortDirection { Ascending, Descending }

    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }
}

// Namespaces that the apps import without using anything from them.
namespace Telerik.DataSource.Extensions { internal static class NamespaceMarker { } }
namespace Telerik.Blazor.Components.Grid { internal static class NamespaceMarker { } }
namespace Telerik.Blazor.Components.Common.Button { internal static class NamespaceMarker { } }
namespace Telerik.Blazor.Components.Common.Charts.Series { internal static class NamespaceMarker { } }
