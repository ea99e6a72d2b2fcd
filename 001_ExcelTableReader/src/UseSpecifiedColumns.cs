/*
 * Keeps only the headers found in the given list, compared ignoring case. List entries are matched
 * as given, without trimming.
 */
using System;
using System.Collections.Generic;

namespace ExcelTableReader
{
	public class UseSpecifiedColumns : IExcelColumnSelector
	{
		readonly HashSet<string> headers;

		public UseSpecifiedColumns(IEnumerable<string> headers)
		{
			this.headers = new HashSet<string>(headers, StringComparer.OrdinalIgnoreCase);
		}

		public bool IncludeColumn(string header)
		{
			return headers.Contains(header);
		}
	}
}
