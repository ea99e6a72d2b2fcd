/*
 * Wraps the cell values of one worksheet row, together with its 1-based row number, and reads them
 * by column either as headers or as typed values. Typed reads cast the stored object directly. An
 * empty cell read as a value type and a value of the wrong type therefore raise different
 * exceptions, and each names the cell, such as C7. The overloads that take a default return that
 * default for empty cells instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using ExcelTableReader.Properties;

namespace ExcelTableReader
{
	public class ExcelTableRow
	{
		readonly object[] entries;

		public int RowIndex { get; private set; }

		public ExcelTableRow(object[] entries, int rowIndex)
		{
			this.entries = entries;
			RowIndex = rowIndex;
		}

		public bool IsEmpty()
		{
			return entries.All(e => e == null);
		}

		public ExcelTableColumns ReadColumnHeaders()
		{
			return ReadColumnHeaders(new UseAllColumns());
		}

		public ExcelTableColumns ReadColumnHeaders(IEnumerable<string> columnSelector)
		{
			return ReadColumnHeaders(new UseSpecifiedColumns(columnSelector));
		}

		ExcelTableColumns ReadColumnHeaders(IExcelColumnSelector columnSelector)
		{
			return new ExcelTableColumns(entries, columnSelector);
		}

		public double ReadDouble(ExcelTableColumn column, double defaultValue)
		{
			return Read(column, defaultValue);
		}

		public string ReadString(ExcelTableColumn column, string defaultValue)
		{
			// Reads the cell as object so that numeric cells become text instead of failing the
			// cast.
			var value = Read<object>(column, defaultValue);
			if (value == null)
				return null;
			
			return value.ToString();
		}

		public double ReadDouble(ExcelTableColumn column)
		{
			return Read<double>(column);
		}

		public string ReadString(ExcelTableColumn column)
		{
			// Casting null to string does not throw, so an empty cell yields null here.
			return Read<string>(column);
		}

		public double ReadRequiredDouble(ExcelTableColumn column)
		{
			return ReadRequiredValue<double>(column);
		}

		public bool ReadRequiredBoolean(ExcelTableColumn column)
		{
			return ReadRequiredValue<bool>(column);
		}

		public string ReadRequiredString(ExcelTableColumn column)
		{
			var value = ReadRequiredValue<object>(column);

			// Both an empty cell and an empty string count as missing.
			if (value == null || value.ToString().Length == 0)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.MissingValueAtCellFormat, CellNumber(column)));
			}

			return value.ToString();
		}

		T Read<T>(ExcelTableColumn column, T defaultValue)
		{
			// Only this overload checks the index against the entry count; the public Read<T> does
			// not.
			return column != null
				&& entries.Length > column.Index
				&& entries[column.Index] != null
					? Read<T>(column)
					: defaultValue;
		}

		T ReadRequiredValue<T>(ExcelTableColumn column)
		{
			try
			{
				return Read<T>(column);
			}
			catch (ExcelTableValueMissingException e)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.MissingValueAtCellFormat, CellNumber(column)), e);
			}
		}

		public T Read<T>(ExcelTableColumn column)
		{
			try
			{
				// Unboxing null to a value type such as double throws NullReferenceException,
				// which is then reported as a missing value.
				return (T) entries[column.Index];
			}
			catch (NullReferenceException e)
			{
				throw new ExcelTableValueMissingException(string.Format(CultureInfo.CurrentCulture, Resources.MissingValueAtCellFormat, CellNumber(column)), e);
			}
			catch (InvalidCastException e)
			{
				// For example, System.Double appears as Double in the message.
				var typeName = typeof (T).ToString().Replace("System.", string.Empty);
				var cellNumber = ExcelWorkbookExtensions.CellNumber(column.Index + 1, RowIndex);

				var message = string.Format(CultureInfo.CurrentCulture, Resources.CouldNotConvertFormat, cellNumber, entries[column.Index], typeName);

				throw new ExcelTableIncorrectValueTypeException(message, e);
			}
		}

		public string CellNumber(ExcelTableColumn column)
		{
			// Index is zero-based while Excel columns start at 1, so Index 0 in row 5 gives A5.
			return ExcelWorkbookExtensions.CellNumber(column.Index + 1, RowIndex);
		}
	}
}
