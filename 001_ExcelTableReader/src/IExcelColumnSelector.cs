/*
 * Decides which trimmed header titles ExcelTableColumns keeps.
 */
namespace ExcelTableReader
{
	public interface IExcelColumnSelector
	{
		bool IncludeColumn(string header);
	}
}
