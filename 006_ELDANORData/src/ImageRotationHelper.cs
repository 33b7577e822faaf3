/*
 * Produces an upright copy of an image by reading its EXIF orientation tag and applying the
 * matching GDI+ rotate or flip; all changes are made on a clone, so the source image is not
 * modified.
 */
using System;
using System.Drawing;
using System.Linq;

namespace ELDANOR.Data.Controllers
{
    public class ImageRotationHelper
    {
        /// <summary>
        /// Property ID of the EXIF Orientation tag.
        /// </summary>
        private static readonly Int32 ORIENTATION_ID = 0x112;

        public static Image GetCorrectlyRotatedImage(Image sourceImage)
        {
            var correctlyRotatedImage = sourceImage.Clone() as Image;

            if (sourceImage.PropertyIdList.Contains(ORIENTATION_ID))
            {
                // Only the first byte of the tag's value is read and mapped.
                var rotateFlipType = GetRotateFlipTypeByExifOrientationData(sourceImage.GetPropertyItem(ORIENTATION_ID).Value[0]);
                if (rotateFlipType != RotateFlipType.RotateNoneFlipNone)
                {
                    correctlyRotatedImage.RotateFlip(rotateFlipType);
                    // The tag is removed from the copy only when a transform was applied, so the
                    // copy no longer claims an orientation that has already been applied.
                    correctlyRotatedImage.RemovePropertyItem(ORIENTATION_ID);
                }
            }

            return correctlyRotatedImage;
        }

        private static RotateFlipType GetRotateFlipTypeByExifOrientationData(Int32 orientation)
        {
            switch (orientation)
            {
                case 1:
                    return RotateFlipType.RotateNoneFlipNone;
                case 2:
                    return RotateFlipType.RotateNoneFlipX;
                case 3:
                    return RotateFlipType.Rotate180FlipNone;
                case 4:
                    return RotateFlipType.Rotate180FlipX;
                case 5:
                    return RotateFlipType.Rotate90FlipX;
                case 6:
                    return RotateFlipType.Rotate90FlipNone;
                case 7:
                    return RotateFlipType.Rotate270FlipX;
                case 8:
                    return RotateFlipType.Rotate270FlipNone;
                // Values outside 1 to 8 leave the image unchanged.
                default:
                    return RotateFlipType.RotateNoneFlipNone;
            }
        }

    }
}
