// Example: prints the header and rows of the first worksheet of the spreadsheet named on the command line,
// tab-separated, up to the first empty row.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExcelTableReader.Example
{
	static class Program
	{
		static int Main(string[] args)
		{
			try
			{
				using (var reader = new ExcelReader(args[0], 1, 32, row => row.IsEmpty()))
				{
					List<string> headings = null;
					ExcelTableColumns columns = null;

					foreach (var row in reader)
					{
						if (headings == null)
						{
							// the headings run up to the first empty header cell
							headings = new List<string>();
							for (string heading; (heading = row.ReadString(new ExcelTableColumn(headings.Count), null)) != null;)
								headings.Add(heading.Trim());

							columns = row.ReadColumnHeaders(headings);
						}

						Console.WriteLine(string.Join("\t", headings.Select(h => row.ReadString(columns.Column(h), string.Empty))));
					}
				}
			}
			catch (InvalidOperationException e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			return 0;
		}
	}
}
