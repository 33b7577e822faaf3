/*
 * Reply for an unsupported version, with a preset message and the supported and requested version
 * numbers.
 */
namespace ELDANOR.Data.Models.App
{
    public class VersionNotSupportedResponse
    {
        public string Message { get; set; } = "The server does not support, or refuses to support, the version that was used in the request.";
        public int SupportedVersion { get; set; }
        public int RequestedVersion { get; set; }
    }
}
