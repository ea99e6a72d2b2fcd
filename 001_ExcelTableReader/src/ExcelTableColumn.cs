/*
 * Holds a zero-based index into a row's entries.
 */
namespace ExcelTableReader
{
	public class ExcelTableColumn
	{
		public int Index { get; private set; }

		public ExcelTableColumn(int index)
		{
			Index = index;
		}
	}
}
