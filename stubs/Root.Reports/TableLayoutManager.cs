// Stand-in for the Root.Reports (Report.NET) table layout manager: only the members ELDANOR's MonthReport calls.
// Rows are laid out into containers of rContainerHeightMM; when a row does not fit, a new container is asked for
// through eNewContainer (the caller places it on a new page) and the column headers are repeated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Root.Reports
{
    public enum TlmHeightMode { Static, AdjustLast }

    public enum TlmTextMode { SingleLine, MultiLine }

    public class TlmCellDef
    {
        public double? rAlignH;
        public double? rAlignV;
        public TlmTextMode? tlmTextMode;
        public PenProp penProp_LineBottom;
        public BrushProp brushProp_Back;
    }

    public abstract class TlmBase : IDisposable
    {
        public class NewContainerEventArgs : EventArgs
        {
            public readonly Container container;

            internal NewContainerEventArgs(Container container) => this.container = container;
        }

        public event EventHandler<NewContainerEventArgs> eNewContainer;

        protected Container NewContainer(double width, double height)
        {
            var container = new Container { rWidthMM = width, rHeightMM = height };
            eNewContainer?.Invoke(this, new NewContainerEventArgs(container));
            return container;
        }

        public abstract void Dispose();
    }

    public class TlmColumnMM
    {
        internal readonly string header;
        internal readonly double widthMM;
        public TlmCellDef tlmCellDef_Default = new TlmCellDef();

        public TlmColumnMM(TableLayoutManager tlm, string header, double rWidthMM)
        {
            this.header = header;
            widthMM = rWidthMM;
            tlm.columns.Add(this);
        }
    }

    public class TableLayoutManager : TlmBase
    {
        private const double marginH = 1.0, marginV = 0.6;

        internal readonly List<TlmColumnMM> columns = new List<TlmColumnMM>();
        private readonly FontProp fontProp_Header;
        public double rContainerHeightMM = 250;
        public TlmHeightMode tlmHeightMode;
        public TlmCellDef tlmCellDef_Header = new TlmCellDef();
        public TlmCellDef tlmCellDef_Default = new TlmCellDef();

        private Container container;
        private double curY;
        private Row row;

        private class Row
        {
            internal BrushProp back;
            internal PenProp lineBottom;
            internal List<(RepObj obj, double y)>[] cells;
            internal double[] cursor;
        }

        public TableLayoutManager(FontProp fontProp_Header) => this.fontProp_Header = fontProp_Header;

        public void NewRow()
        {
            CommitRow();
            // Background and bottom line are taken from the table-wide default only, so a column's
            // brushProp_Back and penProp_LineBottom are never read, unlike Report.NET, where a
            // column's cell definition applies to its cells.
            row = new Row
            {
                back = tlmCellDef_Default.brushProp_Back,
                lineBottom = tlmCellDef_Default.penProp_LineBottom,
                cells = columns.Select(_ => new List<(RepObj, double)>()).ToArray(),
                cursor = new double[columns.Count]
            };
        }

        /// <summary>Adds an object to the current line of a cell of the current row (multi-line text is wrapped downwards).</summary>
        public void Add(int iColumn, RepObj repObj)
        {
            TlmColumnMM column = columns[iColumn];
            List<RepObj> lines = repObj is RepString s && (column.tlmCellDef_Default.tlmTextMode ?? tlmCellDef_Default.tlmTextMode) == TlmTextMode.MultiLine
                ? s.fontProp.Wrap(s.text, column.widthMM - 2 * marginH).Select(l => (RepObj)new RepString(s.fontProp, l)).ToList()
                : new List<RepObj> { repObj };
            for (int i = 0; i < lines.Count; i++)
            {
                if (i > 0)
                {
                    row.cursor[iColumn] += LineHeight(lines[i - 1]);
                }
                row.cells[iColumn].Add((lines[i], row.cursor[iColumn]));
            }
        }

        /// <summary>Moves the current line of a cell down.</summary>
        public void NewLineMM(int iColumn, double rMM) => row.cursor[iColumn] += rMM;

        private static double LineHeight(RepObj obj) => obj is RepString s ? s.fontProp.rLineFeedMM : obj.HeightMM;

        private static double ContentHeight(List<(RepObj obj, double y)> cell) => cell.Count == 0 ? 0 : cell.Max(c => c.y + LineHeight(c.obj));

        private double Width => columns.Sum(c => c.widthMM);

        private void CommitRow()
        {
            if (row == null)
            {
                return;
            }
            double height = row.cells.Select(ContentHeight).DefaultIfEmpty(0).Max() + 2 * marginV;
            if (container == null || curY + height > container.rHeightMM)
            {
                StartContainer();
            }
            if (row.back != null)
            {
                container.AddMM(0, curY, new RepRect(row.back, Width, height));
            }
            PlaceCells(row.cells, curY, height, c => c.tlmCellDef_Default.rAlignH ?? tlmCellDef_Default.rAlignH ?? 0, tlmCellDef_Default.rAlignV ?? 0);
            curY += height;
            if (row.lineBottom != null)
            {
                container.AddMM(0, curY, new RepLineMM(row.lineBottom, Width, 0));
            }
            row = null;
        }

        private void StartContainer()
        {
            container = NewContainer(Width, rContainerHeightMM);
            curY = 0;
            var cells = columns.Select(c => fontProp_Header.Wrap(c.header, c.widthMM - 2 * marginH)
                .Select((line, i) => ((RepObj)new RepString(fontProp_Header, line), i * fontProp_Header.rLineFeedMM)).ToList()).ToArray();
            double height = cells.Max(c => c.Count) * fontProp_Header.rLineFeedMM + 2 * marginV;
            // Of tlmCellDef_Header only rAlignV is read: the header gets no background or bottom
            // line, and its horizontal alignment comes from the columns, whereas Report.NET
            // formats the header row from its header cell definition.
            PlaceCells(cells, curY, height, c => c.tlmCellDef_Default.rAlignH ?? 0, tlmCellDef_Header.rAlignV ?? 0);
            curY += height;
        }

        private void PlaceCells(List<(RepObj obj, double y)>[] cells, double top, double height, Func<TlmColumnMM, double> alignH, double alignV)
        {
            double left = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                double contentHeight = ContentHeight(cells[i]);
                double offsetY = top + marginV + alignV * (height - 2 * marginV - contentHeight);
                double a = alignH(columns[i]);
                foreach (var (obj, y) in cells[i])
                {
                    container.AddAlignedMM(left + marginH + a * (columns[i].widthMM - 2 * marginH), a, offsetY + y, 0, obj);
                }
                left += columns[i].widthMM;
            }
        }

        public override void Dispose()
        {
            CommitRow();
            if (tlmHeightMode == TlmHeightMode.AdjustLast && container != null)
            {
                container.rHeightMM = curY;
            }
        }
    }
}
