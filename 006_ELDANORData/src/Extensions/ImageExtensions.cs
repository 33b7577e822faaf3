/*
 * Recognises JPG, BMP, GIF and PNG data by comparing leading bytes with signature lists stored as
 * upper-case two-digit hex strings. Both IsImage overloads read at most eight bytes one at a time.
 * After each byte they test whether the bytes read so far start with any whole signature.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ELDANOR.Data.Controllers.Extensions
{
    public static class ImageExtensions
    {
        private static readonly List<string> JPG = new List<string> { "FF", "D8" };
        private static readonly List<string> BMP = new List<string> { "42", "4D" };
        private static readonly List<string> GIF = new List<string> { "47", "49", "46" };
        private static readonly List<string> PNG = new List<string> { "89", "50", "4E", "47", "0D", "0A", "1A", "0A" };
        private static readonly List<List<string>> IMAGE_TYPES = new List<List<string>> { JPG, BMP, GIF, PNG };

        /// <summary>
        /// Checks if given Stream is an image type
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static bool IsImage(this Stream stream)
        {
            // The stream must be seekable; it is rewound first and is left positioned after the
            // bytes that were read.
            stream.Seek(0, SeekOrigin.Begin);
            var bytesIterated = new List<string>();

            for (var i = 0; i < 8; i++)
            {
                // At end of stream ReadByte returns -1, which formats as FFFFFFFF and matches no
                // signature.
                var bit = stream.ReadByte().ToString("X2"); // hex format
                bytesIterated.Add(bit);
                // Take yields fewer items than a signature holds until enough bytes are read, so
                // SequenceEqual fails until then; JPG, for example, can match after the second
                // byte.
                var isImage = IMAGE_TYPES.Any(img => bytesIterated.Take(img.Count).SequenceEqual(img));

                if (isImage)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if given byte array is an image type
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static bool IsImage(this byte[] bytes)
        {
            var bytesIterated = new List<string>();

            for (var i = 0; i < 8; i++)
            {
                // The array needs at least eight bytes unless a signature matches earlier,
                // otherwise indexing throws.
                string bit = bytes[i].ToString("X2"); // hex format
                bytesIterated.Add(bit);
                var isImage = IMAGE_TYPES.Any(img => bytesIterated.Take(img.Count).SequenceEqual(img));

                if (isImage)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
