/*
 * Maps a row's header titles to column positions so that rows can be read by heading, with lookups
 * that ignore case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExcelTableReader.Properties;

namespace ExcelTableReader
{
	public class ExcelTableColumns
	{
		readonly Dictionary<string, ExcelTableColumn> columnKey;

		public ExcelTableColumns(object[] columnTitles, IExcelColumnSelector columnSelector)
		{
			columnKey = new Dictionary<string, ExcelTableColumn>(StringComparer.OrdinalIgnoreCase);

			for (int i = 0; i < columnTitles.Length; ++i)
			{
				if (columnTitles[i] != null)
				{
					// Null or blank titles are skipped. Titles are trimmed before selection and
					// lookup, and a repeated title (ignoring case) throws
					// InvalidOperationException.
					string title = columnTitles[i].ToString().Trim();

					if (!string.IsNullOrEmpty(title) && columnSelector.IncludeColumn(title))
					{
						try
						{
							columnKey.Add(title, new ExcelTableColumn(i));
						}
						catch (ArgumentException e)
						{
							throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidHeaderEntry, title), e);
						}
					}
				}
			}
		}

		public ExcelTableColumn Column(string heading)
		{
			columnKey.TryGetValue(heading, out var column);

			return column;
		}

		public ExcelTableColumn ColumnBeginning(string heading)
		{
			// Returns null when no key starts with heading. When several keys match, the
			// dictionary's enumeration order decides which one is returned.
			return columnKey
				.FirstOrDefault(c => c.Key.StartsWith(heading, StringComparison.OrdinalIgnoreCase))
				.Value;
		}

		public ExcelTableColumn RequiredColumn(string heading)
		{
			var column = Column(heading);
			// Unlike Column, a missing heading throws here instead of returning null.
			if (column == null)
				throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ColumnHeaderMissingFormat, heading));

			return column;
		}
	}
}
