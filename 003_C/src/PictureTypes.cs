/*
 * Picture states, WebProfilePicture 0 to NoPicture 4, numbered by declaration order.
 */
namespace ELDANOR.Common
{
    public enum PictureTypes
    {
        WebProfilePicture,
        Original,
        OriginalRejected,
        OriginalPending,
        NoPicture
    }
}
