/*
 * Reads worksheet rows through Excel ranges and converts 1-based column and row numbers into
 * A1-style cell names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using ExcelTableReader.Properties;

namespace ExcelTableReader
{
	public static class ExcelWorkbookExtensions
	{
		public static ExcelTableRow ReadRow(this Worksheet worksheet, int index, int minColumnCount)
		{
			int firstColumnIndex = 1;
			var cells = new List<object>();
			bool done = false;

			while (!done)
			{
				var loadedCells = worksheet.ReadCells(index, firstColumnIndex, minColumnCount).ToList();

				if (loadedCells.Any(e => e != null))
					cells.AddRange(loadedCells);
				else
					done = true;

				firstColumnIndex += minColumnCount;
			}

			return new ExcelTableRow(cells.ToArray(), index);
		}

		static IEnumerable<object> ReadCells(this Worksheet worksheet, int rowIndex, int firstColumn, int columnCount)
		{
			var firstCell = CellNumber(firstColumn, rowIndex);
			var lastCell = CellNumber(firstColumn + columnCount - 1, rowIndex);

			var range = worksheet.get_Range(firstCell, lastCell);

			// The range value is a 1-based two-dimensional array, which here has one row.
			var cells = (Array) range.get_Value(XlRangeValueDataType.xlRangeValueDefault);
			for (int i = 0; i < cells.Length; ++i)
				yield return cells.GetValue(1, i + 1);
		}

		public static string CellNumber(int columnIndex, int rowIndex)
		{
			return ColumnNumber(columnIndex) + rowIndex.ToString(CultureInfo.CurrentCulture);
		}

		// based on http://support.microsoft.com/kb/302125
		public static string ColumnNumber(int column)
		{
			if (column < 1)
				throw new ArgumentException(@"Value must be greater than 0", "column");

			int remainder;
			// For column 28, DivRem(27, 26) gives high 1 and remainder 1, so A then B makes AB.
			// Column 26 gives high 0 and Z alone. Any column above 702 (ZZ) makes ToColumnLetter
			// throw.
			int high = Math.DivRem(column - 1, 26, out remainder);

			var result = new StringBuilder(2);
			if (high > 0)
				result.Append(ToColumnLetter(high - 1));

			result.Append(ToColumnLetter(remainder));

			return result.ToString();
		}

		static string ToColumnLetter(int column)
		{
			if (column >= 26)
				throw new ArgumentException(Resources.ColumnMustNotBeMoreThan26, "column");

			return char.ConvertFromUtf32('A' + column);
		}
	}
}
