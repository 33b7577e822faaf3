// Stand-in for Root.Reports (the Report.NET PDF library, not served). Only the members ELDANOR's MonthReport calls, written
// from that caller: pages, containers, strings, lines, and a table layout manager that breaks rows onto new containers.
// Report.Save hands the laid-out pages on to PDFsharp (6.2.4) to write a real PDF. All positions and sizes are in millimetres.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Color = System.Drawing.Color;

namespace Root.Reports
{
    public abstract class Report
    {
        internal readonly List<Page> pages = new List<Page>();
        public Page page_Cur;
        private bool created;

        static Report()
        {
            if (GlobalFontSettings.FallbackFontResolver == null)
            {
                GlobalFontSettings.FallbackFontResolver = new SystemFontResolver();
            }
        }

        protected abstract void Create();

        public void Save(string path)
        {
            if (!created)
            {
                created = true;
                Create();
            }
            using var document = new PdfDocument();
            foreach (Page page in pages)
            {
                PdfPage pdfPage = document.AddPage();
                pdfPage.Width = XUnit.FromMillimeter(Page.PageWidthMM);
                pdfPage.Height = XUnit.FromMillimeter(Page.PageHeightMM);
                using XGraphics gfx = XGraphics.FromPdfPage(pdfPage, XGraphicsUnit.Millimeter);
                page.Render(gfx, 0, 0);
            }
            document.Save(path);
        }

        internal static XColor ToXColor(Color c) => XColor.FromArgb(c.A, c.R, c.G, c.B);
    }

    public abstract class RepObj
    {
        internal abstract double WidthMM { get; }
        internal abstract double HeightMM { get; }
        internal abstract void Render(XGraphics gfx, double left, double top);
    }

    public class Container : RepObj
    {
        private readonly List<(double x, double alignH, double y, double alignV, RepObj obj)> items = new();
        public double rWidthMM;
        public double rHeightMM;

        internal override double WidthMM => rWidthMM;
        internal override double HeightMM => rHeightMM;

        public void AddAlignedMM(double rX, double rAlignH, double rY, double rAlignV, RepObj repObj) => items.Add((rX, rAlignH, rY, rAlignV, repObj));

        public void AddMM(double rX, double rY, RepObj repObj) => AddAlignedMM(rX, 0, rY, 0, repObj);

        public void AddCT_MM(double rX, double rY, RepObj repObj) => AddAlignedMM(rX, 0.5, rY, 0, repObj);

        internal override void Render(XGraphics gfx, double left, double top)
        {
            foreach (var (x, alignH, y, alignV, obj) in items)
            {
                obj.Render(gfx, left + x - alignH * obj.WidthMM, top + y - alignV * obj.HeightMM);
            }
        }
    }

    public class Page : Container
    {
        internal const double PageWidthMM = 210, PageHeightMM = 297;

        public Page(Report report)
        {
            rWidthMM = PageWidthMM;
            rHeightMM = PageHeightMM;
            report.pages.Add(this);
            report.page_Cur = this;
        }
    }

    public class FontDef
    {
        public enum StandardFont { Helvetica }

        internal readonly string familyName;

        /// <summary>
        /// The report argument is ignored and Helvetica is the only font offered, whereas
        /// Report.NET's FontDef registers the font with the report and also offers the other
        /// standard PDF fonts.
        /// </summary>
        public FontDef(Report report, StandardFont standardFont) => familyName = standardFont.ToString();
    }

    public abstract class FontProp
    {
        private static readonly XGraphics measure = XGraphics.CreateMeasureContext(new XSize(Page.PageWidthMM, Page.PageHeightMM), XGraphicsUnit.Millimeter, XPageDirection.Downwards);
        internal readonly FontDef fontDef;
        internal readonly double sizeMM;
        public bool bBold;

        protected FontProp(FontDef fontDef, double sizeMM)
        {
            this.fontDef = fontDef;
            this.sizeMM = sizeMM;
        }

        public double rLineFeedMM => sizeMM * 1.2;

        internal XFont XFont => new XFont(fontDef.familyName, sizeMM, bBold ? XFontStyleEx.Bold : XFontStyleEx.Regular); // world unit is mm

        internal double WidthMM(string text)
        {
            lock (measure)
            {
                return measure.MeasureString(text, XFont).Width;
            }
        }

        /// <summary>Splits a text into lines that fit into the given width (words are not broken).</summary>
        internal List<string> Wrap(string text, double widthMM)
        {
            var lines = new List<string>();
            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && WidthMM(candidate) > widthMM)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add(line);
            }
            return lines;
        }
    }

    public class FontPropMM : FontProp
    {
        public FontPropMM(FontDef fontDef, double rSizeMM) : base(fontDef, rSizeMM)
        {
        }
    }

    public class PenProp
    {
        internal readonly XPen pen;

        /// <summary>Pen of the given width in points.</summary>
        public PenProp(Report report, double rWidth, Color color) => pen = new XPen(Report.ToXColor(color), rWidth * 25.4 / 72);
    }

    public class BrushProp
    {
        internal readonly XBrush brush;

        public BrushProp(Report report, Color color) => brush = new XSolidBrush(Report.ToXColor(color));
    }

    public class RepString : RepObj
    {
        internal readonly FontProp fontProp;
        internal readonly string text;

        public RepString(FontProp fontProp, string text)
        {
            this.fontProp = fontProp;
            this.text = text ?? "";
        }

        internal override double WidthMM => fontProp.WidthMM(text);
        internal override double HeightMM => fontProp.sizeMM;

        /// <summary>
        /// Text is always drawn with a black brush; Report.NET's FontProp carries its own colour,
        /// which this stub has no member for.
        /// </summary>
        internal override void Render(XGraphics gfx, double left, double top) =>
            gfx.DrawString(text, fontProp.XFont, XBrushes.Black, new XPoint(left, top), XStringFormats.TopLeft);
    }

    public class RepLineMM : RepObj
    {
        private readonly PenProp penProp;
        private readonly double rDeltaX, rDeltaY;

        public RepLineMM(PenProp penProp, double rDeltaX, double rDeltaY)
        {
            this.penProp = penProp;
            this.rDeltaX = rDeltaX;
            this.rDeltaY = rDeltaY;
        }

        internal override double WidthMM => Math.Abs(rDeltaX);
        internal override double HeightMM => Math.Abs(rDeltaY);

        internal override void Render(XGraphics gfx, double left, double top) =>
            gfx.DrawLine(penProp.pen, left, top, left + rDeltaX, top + rDeltaY);
    }

    internal class RepRect : RepObj
    {
        private readonly BrushProp brushProp;
        private readonly double width, height;

        internal RepRect(BrushProp brushProp, double width, double height)
        {
            this.brushProp = brushProp;
            this.width = width;
            this.height = height;
        }

        internal override double WidthMM => width;
        internal override double HeightMM => height;

        internal override void Render(XGraphics gfx, double left, double top) => gfx.DrawRectangle(brushProp.brush, left, top, width, height);
    }

    internal class SystemFontResolver : IFontResolver
    {
        private static readonly string[] folders = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", "/System/Library/Fonts" };
        private static readonly string[] regular = { "arial.ttf", "LiberationSans-Regular.ttf", "DejaVuSans.ttf", "FreeSans.ttf" };
        private static readonly string[] bold = { "arialbd.ttf", "LiberationSans-Bold.ttf", "DejaVuSans-Bold.ttf", "FreeSansBold.ttf" };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // The family name and italic flag are ignored, so every font becomes the first regular
            // or bold sans-serif file found on this machine, and null if none is found; Report.NET
            // instead draws its standard fonts from the metrics it carries itself.
            string file = Find(isBold ? bold : regular) ?? Find(regular);
            return file == null ? null : new FontResolverInfo(file);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);

        private static string Find(string[] names) =>
            folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                   .SelectMany(f => names.Select(n => Directory.EnumerateFiles(f, n, SearchOption.AllDirectories).FirstOrDefault()))
                   .FirstOrDefault(p => p != null);
    }
}
