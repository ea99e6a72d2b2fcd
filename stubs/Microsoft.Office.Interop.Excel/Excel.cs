// Stub: stands in for the Excel interop assembly, which needs Excel itself. Only the members that
// ExcelTableReader calls; the workbook is read through ExcelDataReader and its values given as Excel gives them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ExcelDataReader;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlRangeValueDataType
	{
		xlRangeValueDefault = 10
	}

	public interface Application
	{
		Workbooks Workbooks { get; }

		void Quit();
	}

	public class ApplicationClass : Application
	{
		public Workbooks Workbooks { get; } = new Workbooks();

		public void Quit()
		{
		}
	}

	public class Workbooks
	{
		public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
		{
			try
			{
				bool csv = string.Equals(Path.GetExtension(Filename), ".csv", StringComparison.OrdinalIgnoreCase);
				using (var stream = File.OpenRead(Filename))
				using (var reader = csv ? ExcelReaderFactory.CreateCsvReader(stream) : ExcelReaderFactory.CreateReader(stream))
				{
					var sheets = new List<Worksheet>();
					do
					{
						var rows = new List<object[]>();
						while (reader.Read())
						{
							var row = new object[reader.FieldCount];
							for (int i = 0; i < row.Length; ++i)
								row[i] = csv ? FromText(reader.GetValue(i)) : reader.GetValue(i);

							rows.Add(row);
						}

						sheets.Add(new Worksheet(rows));
					}
					while (reader.NextResult());

					return new Workbook(sheets);
				}
			}
			catch (Exception e)
			{
				throw new COMException(e.Message, e);
			}
		}

		// Excel takes a CSV cell that reads as a number for a number, and an empty one for no value.
		static object FromText(object value)
		{
			var text = value as string;
			if (string.IsNullOrEmpty(text))
				return null;

			double number;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object) number : text;
		}
	}

	public class Workbook
	{
		internal Workbook(List<Worksheet> sheets)
		{
			Worksheets = new Sheets(sheets);
		}

		public Sheets Worksheets { get; private set; }

		public void Close(object SaveChanges, object Filename, object RouteWorkbook)
		{
		}
	}

	public class Sheets
	{
		readonly List<Worksheet> sheets;

		internal Sheets(List<Worksheet> sheets)
		{
			this.sheets = sheets;
		}

		public object this[object Index]
		{
			get { return sheets[(int) Index - 1]; }
		}
	}

	public class Worksheet
	{
		readonly List<object[]> rows;

		internal Worksheet(List<object[]> rows)
		{
			this.rows = rows;
		}

		// from the first row holding a value to the last one (A1 on an empty sheet)
		public Range UsedRange
		{
			get
			{
				var used = Enumerable.Range(1, rows.Count).Where(r => rows[r - 1].Any(c => c != null)).DefaultIfEmpty(1).ToList();
				return new Range(this, used.First(), 1, used.Last() - used.First() + 1, 1);
			}
		}

		public Range get_Range(object Cell1, object Cell2)
		{
			int firstRow, firstColumn, lastRow, lastColumn;
			ParseCell((string) Cell1, out firstRow, out firstColumn);
			ParseCell((string) Cell2, out lastRow, out lastColumn);

			return new Range(this, firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
		}

		internal object Cell(int row, int column)
		{
			return row <= rows.Count && column <= rows[row - 1].Length ? rows[row - 1][column - 1] : null;
		}

		// A1-style name, e.g. B3 is row 3, column 2
		static void ParseCell(string cell, out int row, out int column)
		{
			int i = 0;
			for (column = 0; char.IsLetter(cell[i]); ++i)
				column = column * 26 + char.ToUpperInvariant(cell[i]) - 'A' + 1;

			row = int.Parse(cell.Substring(i), CultureInfo.InvariantCulture);
		}
	}

	public class Range
	{
		readonly Worksheet sheet;
		readonly int column;
		readonly int columnCount;

		internal Range(Worksheet sheet, int row, int column, int rowCount, int columnCount)
		{
			this.sheet = sheet;
			this.column = column;
			this.columnCount = columnCount;
			Row = row;
			Count = rowCount;
		}

		public int Row { get; private set; }

		// only Rows.Count is called, so a range is its own rows and counts them
		public Range Rows
		{
			get { return this; }
		}

		public int Count { get; private set; }

		public object get_Value(object RangeValueDataType)
		{
			var values = Array.CreateInstance(typeof(object), new[] { Count, columnCount }, new[] { 1, 1 });
			for (int r = 1; r <= Count; ++r)
				for (int c = 1; c <= columnCount; ++c)
					values.SetValue(sheet.Cell(Row + r - 1, column + c - 1), r, c);

			return values;
		}
	}
}
