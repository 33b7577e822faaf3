/*
 * Picture size choices: Original is 0, and the others double from 64 to 256.
 */
namespace ELDANOR.Common
{
    public enum PictureSize
    {
        Original = 0,
        Small = 64,
        Medium = 128,
        Large = 256
    }
}
