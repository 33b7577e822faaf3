using Microsoft.AspNetCore.Components;

namespace AttendanceStatistics.Web.Shared;

public partial class EmptyLayout : LayoutComponentBase
{
}
