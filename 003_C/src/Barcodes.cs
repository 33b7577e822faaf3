/*
 * Barcode symbologies with display labels. Every value is explicit and the sequence has gaps, so
 * reordering members keeps their numbers.
 */
using System.ComponentModel;

namespace ELDANOR.Common
{
    public enum Barcodes
    {

        /// <summary>
        /// The lowest value is 2 and no member is 0, so a default-initialised Barcodes matches none
        /// of them.
        /// </summary>
        [Description("Codabar")]
        Codabar = 2,

        [Description("Code 11")]
        Code11 = 3,

        [Description("Code 39")]
        Code39 = 4,

        [Description("Code 25 Standard")]
        Code25Standard = 5,

        /// <summary>
        /// Not every value is a single bit. Code25Interleaved (6) equals Codabar (2) | Code39 (4),
        /// so OR-ing members gives ambiguous results.
        /// </summary>
        [Description("Code 25 Interleaved")]
        Code25Interleaved = 6,

        [Description("Code 93 Standard")]
        Code93Standard = 8,

        [Description("Code 93 Extended")]
        Code93Extended = 9,

        [Description("Code 39 Extended")]
        Code39Extended = 10,

        [Description("Code 128")]
        Code128 = 16,

        [Description("Code 128 A")]
        Code128A = 17,

        [Description("Code 128 B")]
        Code128B = 18,

        [Description("Code 128 C")]
        Code128C = 19,

        [Description("DataMatrix")]
        DataMatrix = 32,

        [Description("GS1-128")]
        GS1128 = 33,

        [Description("EAN 8")]
        EAN8 = 64,

        [Description("EAN 13")]
        EAN13 = 128,

        [Description("PDF417")]
        PDF417 = 1024,

        [Description("QR Code")]
        QRCode = 2048,

        [Description("UPC A")]
        UPCA = 16384,

        [Description("UPC E")]
        UPCE = 32768,

        [Description("MSI")]
        CodeMSI = 131072
    }
}
