/*
 * A column selector that keeps every header it is asked about.
 */
namespace ExcelTableReader
{
	public class UseAllColumns : IExcelColumnSelector
	{
		public bool IncludeColumn(string header)
		{
			return true;
		}
	}
}
