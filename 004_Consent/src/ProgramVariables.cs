using System.Text.Json;

namespace ConsentModule
{
    public static class ProgramVariables
    {
        // Options the pages post their models with (the same web defaults GetFromJsonAsync reads with).
        public static JsonSerializerOptions jsonOptions { get; } = new JsonSerializerOptions(JsonSerializerDefaults.Web);
    }
}
