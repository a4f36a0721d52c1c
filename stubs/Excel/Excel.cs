// Stand-in for Microsoft.Office.Interop.Excel (Excel is a host program; its interop package is not
// served). Only the members that CDEXStubExcel calls. Workbooks are real files read and written with
// NPOI; as a user working in Excel would, the stand-in saves a workbook that has a file after each
// change. There is no window: Visible is only kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }
    public enum XlWBATemplate { xlWBATChart = -4109, xlWBATWorksheet = -4167 }
    public enum XlFileFormat { xlWorkbookNormal = -4143, xlOpenXMLWorkbook = 51 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSheetType { xlWorksheet = -4167 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }

    public interface Application
    {
        bool Visible { get; set; }
        object ActiveSheet { get; }
        Workbook ActiveWorkbook { get; }
        Workbooks Workbooks { get; }
        Sheets Sheets { get; }
    }

    public class ApplicationClass : Application
    {
        internal Workbook active;

        public ApplicationClass() { Workbooks = new Workbooks(this); }

        public bool Visible { get; set; }
        public object ActiveSheet { get { return active == null ? null : active.ActiveSheet; } }
        public Workbook ActiveWorkbook { get { return active; } }
        public Workbooks Workbooks { get; private set; }
        public Sheets Sheets { get { return active == null ? null : active.Sheets; } }
    }

    public class Workbooks : IEnumerable
    {
        private readonly ApplicationClass app;
        private readonly List<Workbook> books = new List<Workbook>();
        internal Workbooks(ApplicationClass app) { this.app = app; }

        /// <summary>
        /// Every argument but Filename is ignored, so ReadOnly or Password change nothing, unlike
        /// Excel.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            IWorkbook book;
            using (var stream = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                book = WorkbookFactory.Create(stream);
            return Added(new Workbook(app, book, Path.GetFullPath(Filename)));
        }

        public Workbook Add(object Template)
        {
            var book = new HSSFWorkbook();
            book.CreateSheet("Sheet1");
            return Added(new Workbook(app, book, "Book" + (books.Count + 1)));
        }

        private Workbook Added(Workbook book)
        {
            books.Add(book);
            app.active = book;
            return book;
        }

        public IEnumerator GetEnumerator() { return books.GetEnumerator(); }
    }

    public interface _Workbook
    {
        string FullName { get; }
        void Activate();
        object ActiveSheet { get; }
        Sheets Sheets { get; }
        void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru,
            object TextCodepage, object TextVisualLayout, object Local);
    }

    public class Workbook : _Workbook
    {
        private readonly ApplicationClass app;
        private readonly Dictionary<ISheet, _Worksheet> sheets = new Dictionary<ISheet, _Worksheet>();
        private readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
        private bool saved;
        internal readonly IWorkbook Book;

        internal Workbook(ApplicationClass app, IWorkbook book, string fullName)
        {
            this.app = app;
            Book = book;
            FullName = fullName;
            saved = File.Exists(fullName);
            Sheets = new Sheets(this);
        }

        public string FullName { get; private set; }
        public Sheets Sheets { get; private set; }
        public object ActiveSheet { get { return Sheet(Book.GetSheetAt(Book.ActiveSheetIndex)); } }

        public void Activate() { app.active = this; }

        /// <summary>
        /// FileFormat and every argument but Filename are ignored: the book keeps the format it was
        /// made or opened in, where Excel converts it, e.g. to .xlsx for xlOpenXMLWorkbook.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru,
            object TextCodepage, object TextVisualLayout, object Local)
        {
            FullName = Path.GetFullPath((string)Filename);
            saved = true;
            Save();
        }

        internal _Worksheet Sheet(ISheet sheet)
        {
            _Worksheet result;
            if (!sheets.TryGetValue(sheet, out result))
                sheets[sheet] = result = new _Worksheet(this, sheet);
            return result;
        }

        internal void Activate(_Worksheet sheet)
        {
            int index = Book.GetSheetIndex(sheet.Sheet);
            Book.SetActiveSheet(index);
            Book.SetSelectedTab(index);
            app.active = this;
        }

        /// <summary>A style like the cell's own with the given fill and/or border colour (palette indices)</summary>
        internal ICellStyle Style(ICellStyle from, short fill, short border)
        {
            string key = from.Index + "/" + fill + "/" + border;
            ICellStyle style;
            if (styles.TryGetValue(key, out style)) return style;
            style = Book.CreateCellStyle();
            style.CloneStyleFrom(from);
            if (fill >= 0)
            {
                style.FillForegroundColor = fill;
                style.FillPattern = FillPattern.SolidForeground;
            }
            if (border >= 0)
            {
                style.BorderTop = style.BorderBottom = style.BorderLeft = style.BorderRight = BorderStyle.Thin;
                style.TopBorderColor = style.BottomBorderColor = style.LeftBorderColor = style.RightBorderColor = border;
            }
            return styles[key] = style;
        }

        internal void Save()
        {
            if (!saved) return;
            using (var stream = new FileStream(FullName, FileMode.Create, FileAccess.Write))
                Book.Write(stream);
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook book;
        internal Sheets(Workbook book) { this.book = book; }

        /// <summary>Adds a worksheet in front of the active one and activates it</summary>
        public object Add(object Before, object After, object Count, object Type)
        {
            // Before, After, Count and Type are ignored: one sheet always goes in front of the
            // active one, whereas Excel places it by Before or After and adds Count sheets.
            int index = book.Book.ActiveSheetIndex, n = book.Book.NumberOfSheets + 1;
            while (book.Book.GetSheet("Sheet" + n) != null) n++;
            ISheet sheet = book.Book.CreateSheet("Sheet" + n);
            book.Book.SetSheetOrder(sheet.SheetName, index);
            _Worksheet result = book.Sheet(sheet);
            result.Activate();
            book.Save();
            return result;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < book.Book.NumberOfSheets; i++)
                yield return book.Sheet(book.Book.GetSheetAt(i));
        }
    }

    public class _Worksheet
    {
        internal readonly Workbook Book;
        internal readonly ISheet Sheet;

        internal _Worksheet(Workbook book, ISheet sheet)
        {
            Book = book;
            Sheet = sheet;
            Range = new RangeAccess(this);
        }

        public void Activate() { Book.Activate(this); }

        /// <summary>Renaming to a name Excel refuses (empty, too long, with []:*?/\ or taken) throws</summary>
        public string Name
        {
            get { return Sheet.SheetName; }
            set
            {
                Sheet.Workbook.SetSheetName(Sheet.Workbook.GetSheetIndex(Sheet), value);
                Book.Save();
            }
        }

        public XlSheetVisibility Visible
        {
            get { return Sheet.Workbook.IsSheetHidden(Index) ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVisible; }
            // xlSheetVeryHidden is stored as plain hidden and never read back, unlike Excel, which
            // keeps the two states apart.
            set { Sheet.Workbook.SetSheetHidden(Index, value == XlSheetVisibility.xlSheetVisible ? SheetState.Visible : SheetState.Hidden); }
        }

        private int Index { get { return Sheet.Workbook.GetSheetIndex(Sheet); } }

        /// <summary>From the first to the last row and column holding a cell; A1 on an empty sheet</summary>
        public Range UsedRange
        {
            get
            {
                int r1 = int.MaxValue, r2 = 0, c1 = int.MaxValue, c2 = 0;
                foreach (IRow row in Sheet)
                {
                    if (row.LastCellNum <= 0) continue;
                    r1 = Math.Min(r1, row.RowNum + 1); r2 = Math.Max(r2, row.RowNum + 1);
                    c1 = Math.Min(c1, row.FirstCellNum + 1); c2 = Math.Max(c2, (int)row.LastCellNum);
                }
                return r2 == 0 ? new Range(this, 1, 1, 1, 1, RangeKind.Cells) : new Range(this, r1, c1, r2, c2, RangeKind.Cells);
            }
        }

        /// <summary>
        /// The grid is 65536 rows by 256 columns even for an .xlsx workbook, where Excel has
        /// 1048576 rows by 16384 columns.
        /// </summary>
        public Range Cells { get { return new Range(this, 1, 1, 65536, 256, RangeKind.Cells); } }
        public Range Rows { get { return new Range(this, 1, 1, 65536, 256, RangeKind.Rows); } }
        public Range Columns { get { return new Range(this, 1, 1, 65536, 256, RangeKind.Columns); } }
        public RangeAccess Range { get; private set; }
    }

    /// <summary>The Range[cell1, cell2] property of a worksheet: the smallest range holding both</summary>
    public class RangeAccess
    {
        private readonly _Worksheet sheet;
        internal RangeAccess(_Worksheet sheet) { this.sheet = sheet; }

        public Range this[object Cell1, object Cell2]
        {
            get
            {
                Range a = (Range)Cell1, b = (Range)Cell2;
                return new Range(sheet, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2), RangeKind.Cells);
            }
        }
    }

    internal enum RangeKind { Cells, Rows, Columns }

    /// <summary>A rectangle of cells, rows 1-based inclusive; a whole row or column reaches to the used range's end</summary>
    public class Range
    {
        private readonly _Worksheet sheet;
        private readonly RangeKind kind;
        internal readonly int R1, C1, R2, C2;

        internal Range(_Worksheet sheet, int r1, int c1, int r2, int c2, RangeKind kind)
        {
            if (r1 < 1 || c1 < 1 || r2 < r1 || c2 < c1)
                throw new ArgumentException("Invalid cell reference");
            this.sheet = sheet;
            R1 = r1; C1 = c1; R2 = r2; C2 = c2;
            this.kind = kind;
        }

        /// <summary>Cells[row, column], Rows[row, Missing] or Columns[column, Missing]</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int i = Convert.ToInt32(RowIndex);
                // The row or column starts at column or row 1, not at the range's own edge: for
                // B2:C3, Rows[1] runs from A2 here, while Excel gives B2:C2.
                if (kind == RangeKind.Rows)
                    return new Range(sheet, R1 + i - 1, 1, R1 + i - 1, Math.Max(sheet.UsedRange.C2, 1), RangeKind.Cells);
                if (kind == RangeKind.Columns)
                    return new Range(sheet, 1, C1 + i - 1, Math.Max(sheet.UsedRange.R2, 1), C1 + i - 1, RangeKind.Cells);
                int c = Convert.ToInt32(ColumnIndex);
                return new Range(sheet, R1 + i - 1, C1 + c - 1, R1 + i - 1, C1 + c - 1, RangeKind.Cells);
            }
        }

        public int Count { get { return kind == RangeKind.Rows ? R2 - R1 + 1 : kind == RangeKind.Columns ? C2 - C1 + 1 : (R2 - R1 + 1) * (C2 - C1 + 1); } }
        public Range Rows { get { return new Range(sheet, R1, C1, R2, C2, RangeKind.Rows); } }
        public Range Columns { get { return new Range(sheet, R1, C1, R2, C2, RangeKind.Columns); } }

        /// <summary>The top-left cell's value as it is displayed</summary>
        public object Text
        {
            get
            {
                // Only the top-left cell counts; Excel gives null when the range's cells show
                // different texts.
                ICell cell = Cell(R1, C1, false);
                return cell == null ? "" : new DataFormatter().FormatCellValue(cell);
            }
        }

        /// <summary>A one-dimensional array fills the range row by row; any other value goes into every cell</summary>
        public object Value2
        {
            get
            {
                // Only the top-left cell is read, where Excel gives a two-dimensional array for
                // several cells; an existing blank cell gives "" here rather than null.
                ICell cell = Cell(R1, C1, false);
                if (cell == null) return null;
                if (cell.CellType == CellType.Numeric) return cell.NumericCellValue;
                if (cell.CellType == CellType.Boolean) return cell.BooleanCellValue;
                return cell.StringCellValue;
            }
            set
            {
                // A one-dimensional array runs on from row to row: {1,2,3,4} into A1:B2 gives 1,2
                // and 3,4, and any further cells are blanked, whereas Excel repeats the array on
                // each row (1,2 and 1,2) and writes #N/A past its end.
                Array values = value as Array;
                int i = 0;
                for (int r = R1; r <= R2; r++)
                    for (int c = C1; c <= C2; c++, i++)
                    {
                        object v = values == null ? value : i < values.Length ? values.GetValue(i) : null;
                        ICell cell = Cell(r, c, true);
                        // Types other than double, int and bool, such as long or decimal, are
                        // stored as text, where Excel stores them as numbers.
                        if (v == null) cell.SetBlank();
                        else if (v is double || v is int) cell.SetCellValue(Convert.ToDouble(v));
                        else if (v is bool) cell.SetCellValue((bool)v);
                        else cell.SetCellValue(v.ToString());
                    }
                sheet.Book.Save();
            }
        }

        public Interior Interior { get { return new Interior(this); } }
        public Borders Borders { get { return new Borders(this); } }

        /// <summary>Removes the values and formats of the range's cells</summary>
        public void Clear()
        {
            for (int r = R1; r <= Math.Min(R2, sheet.Sheet.LastRowNum + 1); r++)
            {
                IRow row = sheet.Sheet.GetRow(r - 1);
                if (row == null) continue;
                if (C1 == 1 && C2 >= 256) { sheet.Sheet.RemoveRow(row); continue; }
                for (int c = C1; c <= C2; c++)
                {
                    ICell cell = row.GetCell(c - 1);
                    if (cell != null) row.RemoveCell(cell);
                }
            }
            sheet.Book.Save();
        }

        internal void SetStyle(short fill, short border)
        {
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++)
                {
                    ICell cell = Cell(r, c, true);
                    cell.CellStyle = sheet.Book.Style(cell.CellStyle, fill, border);
                }
            sheet.Book.Save();
        }

        private ICell Cell(int r, int c, bool create)
        {
            IRow row = sheet.Sheet.GetRow(r - 1) ?? (create ? sheet.Sheet.CreateRow(r - 1) : null);
            if (row == null) return null;
            return row.GetCell(c - 1) ?? (create ? row.CreateCell(c - 1) : null);
        }

        /// <summary>The palette index nearest to an OLE colour (0x00BBGGRR)</summary>
        internal static short PaletteIndex(object oleColor)
        {
            int ole = Convert.ToInt32(oleColor);
            var palette = new HSSFWorkbook().GetCustomPalette();
            return palette.FindSimilarColor((byte)(ole & 0xFF), (byte)((ole >> 8) & 0xFF), (byte)((ole >> 16) & 0xFF)).Indexed;
        }
    }

    public class Interior
    {
        private readonly Range range;
        internal Interior(Range range) { this.range = range; }
        public object Color { set { range.SetStyle(Range.PaletteIndex(value), -1); } }
    }

    public class Borders
    {
        private readonly Range range;
        internal Borders(Range range) { this.range = range; }
        public object Color { set { range.SetStyle(-1, Range.PaletteIndex(value)); } }
    }
}
