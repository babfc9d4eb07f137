// Stand-in for Excel's automation library (Microsoft.Office.Interop.Excel), which can't be had here.
// It holds only what ExportExcel_Click calls. The cells set through Value2 are kept and written on
// SaveAs to the file named, as a real .xls workbook through NPOI; the formatting calls are kept only.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlVAlign { xlVAlignCenter = -4108 }
	public enum XlHAlign { xlHAlignCenter = -4108 }
	public enum XlSaveAsAccessMode { xlNoChange = 1 }

	public interface _Application
	{
		Workbooks Workbooks { get; }
		Application Application { get; }
		void Quit();
	}

	public interface Application : _Application
	{
	}

	public class ApplicationClass : Application
	{
		private Workbooks workbooks = new Workbooks();

		public Workbooks Workbooks { get { return workbooks; } }
		public Application Application { get { return this; } }

		/// <summary>
		/// Quit does nothing in this stub, where Excel's closes the application.
		/// </summary>
		public void Quit()
		{
		}
	}

	public class Workbooks
	{
		public _Workbook Add(object template)
		{
			return new _Workbook();
		}

		public void Close()
		{
		}
	}

	public class _Workbook
	{
		private Sheets worksheets = new Sheets();

		public Sheets Worksheets { get { return worksheets; } }

		public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
			object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode,
			object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local)
		{								// write the kept cells ("B12" = column B, row 12) into a new workbook
			HSSFWorkbook book = new HSSFWorkbook();
			ISheet sheet = book.CreateSheet("Sheet1");

			foreach (KeyValuePair<string, object> cell in worksheets.sheet.cells)
			{
				int row = Convert.ToInt32(cell.Key.Substring(1)) - 1;
				IRow sheetRow = sheet.GetRow(row) ?? sheet.CreateRow(row);
				sheetRow.CreateCell(cell.Key[0] - 'A').SetCellValue(cell.Value.ToString());
			}

			using (FileStream fs = new FileStream(filename.ToString(), FileMode.Create, FileAccess.Write))
			{
				book.Write(fs);
			}
		}

		public void Close(object saveChanges, object filename, object routeWorkbook)
		{
		}
	}

	public class Sheets
	{
		internal _Worksheet sheet = new _Worksheet();

		/// <summary>
		/// Any index gives the one sheet in this stub, where Excel returns the sheet at that index.
		/// </summary>
		public object get_Item(object index)
		{
			return sheet;
		}
	}

	public class _Worksheet
	{
		internal Dictionary<string, object> cells = new Dictionary<string, object>();

		/// <summary>
		/// cell2 is ignored, so the range is cell1 alone, where Excel spans cell1 to cell2.
		/// </summary>
		public Range get_Range(object cell1, object cell2)
		{
			return new Range(this, cell1.ToString());
		}
	}

	public class Range
	{
		private _Worksheet sheet;
		private string cell;

		public object RowHeight, MergeCells, VerticalAlignment, HorizontalAlignment;
		public Font Font = new Font();
		public Interior Interior = new Interior();

		public Range(_Worksheet sheet, string cell)
		{
			this.sheet = sheet;
			this.cell = cell;
		}

		public object Value2 { set { sheet.cells[cell] = value; } }
		/// <summary>
		/// This stub gives back the same one-cell range, unlike Excel, which gives the whole
		/// column.
		/// </summary>
		public Range EntireColumn { get { return this; } }

		public void AutoFit()
		{
		}
	}

	public class Font
	{
		public object Bold, Size, ColorIndex;
	}

	public class Interior
	{
		public object ColorIndex;
	}
}
