/*
 * Names the metadata programs; the only one, Office365, is numbered 0.
 */
namespace ELDANOR.Metadata
{
    public enum MetadataPrograms
    {
        Office365 = 0
    }
}
