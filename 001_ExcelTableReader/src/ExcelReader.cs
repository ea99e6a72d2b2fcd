/*
 * Opens an Excel workbook read-only through COM automation, selects one worksheet and enumerates
 * its rows from row 1 as ExcelTableRow objects until a caller-supplied predicate marks the end
 * row. The constructor starts Excel, opens the file and selects the sheet. If any of these fails
 * after Excel has started, it disposes so the Excel process is quit. Callers must call Dispose to
 * close the workbook and quit Excel. A static counter tracks how many Excel instances this class
 * has started and not yet quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using ExcelTableReader.Properties;

namespace ExcelTableReader
{
	// Based on the reading code from http://support.microsoft.com/kb/302084
	// with the following modifications:
	// - specification of the worksheet
	// - replaced the foreach to select an enumerator so that it can be interrupted
	// - handle process clean up in cases when the workbook could not be opened
	public sealed class ExcelReader : IEnumerable<ExcelTableRow>, IDisposable
	{
		readonly Predicate<ExcelTableRow> isLastRow;
		readonly int columnCount;
		/// <summary>
		/// Shared by all instances: StartExcel increments it and StopExcel decrements it.
		/// </summary>
		static int openExcelApplicationsCount;
		readonly Worksheet worksheet;
		Workbook workbook;
		Application excelApplication;

		public ExcelReader(string fileName, int worksheetIndex, int columnCount, Predicate<ExcelTableRow> isLastRow)
		{
			this.columnCount = columnCount;
			this.isLastRow = isLastRow;

			try
			{
				StartExcel();

				if (excelApplication == null)
					throw new InvalidOperationException(Resources.CouldNotStartExcel2007);
			}
			catch (COMException e)
			{
				throw new InvalidOperationException(Resources.CouldNotStartExcel2007, e);
			}

			try
			{
				// The third argument opens the workbook read-only.
				workbook = excelApplication.Workbooks.Open(fileName, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
			}
			catch (COMException e)
			{
				Dispose();
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.CouldNotOpenFileFormat, Path.GetFileName(fileName), e.Message), e);
			}

			try
			{
				// Any failure here, such as an index with no matching sheet, disposes before
				// rethrowing.
				worksheet = (Worksheet) workbook.Worksheets[worksheetIndex];
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public static int OpenExcelApplicationsCount
		{
			get { return openExcelApplicationsCount; }
		}

		void StartExcel()
		{
			excelApplication = new ApplicationClass();
			++openExcelApplicationsCount;
		}

		void StopExcel()
		{
			if (excelApplication != null)
			{
				excelApplication.Quit();
				excelApplication = null;
				--openExcelApplicationsCount;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (workbook != null)
			{
				// Closes without saving changes, and clearing the field makes a second Dispose
				// skip this step.
				workbook.Close(false, Type.Missing, Type.Missing);
				workbook = null;
			}

			// workaround for when creating the excel application didn't succeed
			StopExcel();
		}

		#endregion

		public int RowCount
		{
			get
			{
				var range = worksheet.UsedRange;
				// This gives the last used row number: a used range starting at row 3 with 5 rows
				// gives 3 + 5 - 1 = 7.
				return range.Row + range.Rows.Count - 1;
			}
		}

		#region IEnumerable<ExcelTableRow> Members

		public IEnumerator<ExcelTableRow> GetEnumerator()
		{
			// Worksheet rows are 1-based, so the pre-increment reads row 1 first. The row that
			// matches isLastRow is not yielded, and reading continues until the predicate returns
			// true.
			for (int row = 0; ;)
			{
				var current = worksheet.ReadRow(++row, columnCount);
				if (isLastRow(current))
					yield break;

				yield return current;
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
