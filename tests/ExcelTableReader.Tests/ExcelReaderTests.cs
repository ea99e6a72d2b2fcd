// Tests of ExcelTableReader: reading worksheet rows (job 1) and reading headers and typed cells (job 2).
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ExcelTableReader.Tests
{
	// one class, so no two tests run at once and OpenExcelApplicationsCount stays theirs
	public class ExcelReaderTests
	{
		/// <summary>
		/// These tests read the sample files through Open and check the rows, column headings and
		/// typed cells the reader returns. The shared Columns and Row build a header and a data row
		/// in memory, so the cell-reading tests need no workbook. Tests that open files record
		/// OpenExcelApplicationsCount before and after, to show that a reader leaves no extra Excel
		/// instance open, even when opening fails.
		/// </summary>
		static readonly ExcelTableColumns Columns = new ExcelTableRow(new object[] { "Text", "Empty", "Blank", "Number", "Wide" }, 1).ReadColumnHeaders();
		/// <summary>
		/// This data row has row index 3 and holds four values for five headings, so Wide has no
		/// cell at all. The null and "" values sit in columns B and C, which gives the cell names
		/// B3 and C3 that BadCells expects.
		/// </summary>
		static readonly ExcelTableRow Row = new ExcelTableRow(new object[] { "abc", null, "", 2.0 }, 3);

		static ExcelReader Open(string file, int worksheetIndex = 1)
		{
			// The path is built from the test assembly's folder, so the sample files copied beside
			// it are found whatever the working directory is.
			return new ExcelReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), worksheetIndex, 2, row => row.IsEmpty());
		}

		static ExcelTableColumn C(string heading)
		{
			return Columns.Column(heading);
		}

		[Theory]
		[InlineData("table.xlsx")]
		[InlineData("table.csv")]
		public void ReadsRowsUpToTheCallersLastRow(string file)
		{
			int open = ExcelReader.OpenExcelApplicationsCount;
			using (var reader = Open(file))
			{
				// Only rows 1 to 3 are enumerated, while RowCount still reports 5, so the row
				// count and the enumeration are checked separately.
				Assert.Equal(new[] { 1, 2, 3 }, reader.Select(r => r.RowIndex));
				Assert.Equal(5, reader.RowCount);
			}

			Assert.Equal(open, ExcelReader.OpenExcelApplicationsCount);
		}

		[Fact]
		public void MissingFileOrWorksheetCannotBeOpened()
		{
			int open = ExcelReader.OpenExcelApplicationsCount;
			var e = Assert.Throws<InvalidOperationException>(() => Open("missing.xlsx"));
			// The message starts with the file name as passed to Open, not the full combined path.
			Assert.StartsWith("Could not open file missing.xlsx: ", e.Message);
			Assert.Equal(open, ExcelReader.OpenExcelApplicationsCount);

			// a worksheet that the workbook lacks: Excel is quit all the same
			Assert.ThrowsAny<Exception>(() => Open("table.xlsx", 2));
			Assert.Equal(open, ExcelReader.OpenExcelApplicationsCount);
		}

		// the block of two columns read at a time is widened while it holds values: Note is the third column
		[Theory]
		[InlineData("table.xlsx")]
		[InlineData("table.csv")]
		public void ReadsTypedCellsUnderTheirHeadings(string file)
		{
			using (var reader = Open(file))
			{
				// The rows are read once into a list. Index 0 is the heading row, and the data
				// rows follow it.
				var rows = reader.ToList();
				var columns = rows[0].ReadColumnHeaders();
				// RequiredColumn matches "NAME" while ignoring case, and ColumnBeginning("ma")
				// finds the heading that starts with those letters.
				var name = columns.RequiredColumn("NAME");
				var mass = columns.ColumnBeginning("ma");
				var note = columns.Column("Note");

				// Each data row gives three values, Alpha 12.5 null and Beta 3.0 x. The first
				// row's Note cell has no value, so ReadString returns its default, null.
				Assert.Equal(new object[] { "Alpha", 12.5, null, "Beta", 3.0, "x" },
					rows.Skip(1).SelectMany(r => new object[] { r.ReadRequiredString(name), r.ReadRequiredDouble(mass), r.ReadString(note, null) }));
			}
		}

		[Fact]
		public void HeadingsAreTrimmedMatchedIgnoringCaseAndEmptyOnesSkipped()
		{
			// The headings are " Name " at index 0 and "Mass (g)" at index 4. The null, "" and " "
			// headings in between are skipped, but the following columns keep their true
			// positions.
			var header = new ExcelTableRow(new object[] { " Name ", null, "", " ", "Mass (g)" }, 1);
			var all = header.ReadColumnHeaders();
			Assert.Equal(0, all.Column("name").Index);
			// Column needs the whole heading to match, so "Mass" finds nothing, while
			// ColumnBeginning finds "Mass (g)".
			Assert.Null(all.Column("Mass"));
			Assert.Equal(4, all.ColumnBeginning("MASS").Index);
			Assert.Null(all.ColumnBeginning("Note"));
			Assert.Contains("Charge", Assert.Throws<InvalidOperationException>(() => all.RequiredColumn("Charge")).Message);

			// Passing a list of headings keeps only those columns, matched ignoring case, so Name
			// is not found here.
			var chosen = header.ReadColumnHeaders(new[] { "mass (g)" });
			Assert.Null(chosen.Column("Name"));
			Assert.Equal(4, chosen.RequiredColumn("Mass (g)").Index);
		}

		[Fact]
		public void DuplicateHeadingIsRefusedAmongChosenColumnsOnly()
		{
			var header = new ExcelTableRow(new object[] { "Name", "Mass", "MASS " }, 1);
			// "Mass" and "MASS " are the same once trimmed and compared ignoring case. The error
			// quotes the second one in its trimmed form.
			Assert.Equal("Invalid value 'MASS' found in header", Assert.Throws<InvalidOperationException>(() => header.ReadColumnHeaders()).Message);
			// When only Name is chosen, the duplicate Mass headings are never compared.
			Assert.Equal(0, header.ReadColumnHeaders(new[] { "Name" }).Column("Name").Index);
		}

		[Theory]
		[InlineData("Nope")]
		[InlineData("Empty")]
		[InlineData("Wide")]
		public void DefaultFormsGiveTheDefaultWithoutValue(string heading)
		{
			// A missing column (Nope), a null cell (Empty) and a cell beyond the row's values
			// (Wide) all return the default.
			Assert.Equal(-1, Row.ReadDouble(C(heading), -1));
			Assert.Equal("-", Row.ReadString(C(heading), "-"));
		}

		/// <summary>
		/// ReadDouble without a default throws ExcelTableValueMissingException on an empty cell,
		/// while the ReadRequired forms throw InvalidOperationException with the same message. An
		/// "" cell counts as missing for a required string. A default does not cover a value of the
		/// wrong type, so "abc" still fails with default 0.
		/// </summary>
		public static TheoryData<Func<object>, Type, string> BadCells = new TheoryData<Func<object>, Type, string>
		{
			{ () => Row.ReadDouble(C("Empty")), typeof(ExcelTableValueMissingException), "Missing value at cell B3." },
			{ () => Row.ReadRequiredDouble(C("Empty")), typeof(InvalidOperationException), "Missing value at cell B3." },
			{ () => Row.ReadRequiredString(C("Empty")), typeof(InvalidOperationException), "Missing value at cell B3." },
			{ () => Row.ReadRequiredString(C("Blank")), typeof(InvalidOperationException), "Missing value at cell C3." },
			{ () => Row.ReadString(C("Number")), typeof(ExcelTableIncorrectValueTypeException), "Could not convert value '2' in cell D3 to a String." },
			{ () => Row.ReadDouble(C("Text"), 0), typeof(ExcelTableIncorrectValueTypeException), "Could not convert value 'abc' in cell A3 to a Double." },
			{ () => Row.ReadRequiredDouble(C("Text")), typeof(ExcelTableIncorrectValueTypeException), "Could not convert value 'abc' in cell A3 to a Double." },
		};

		[Theory]
		[MemberData(nameof(BadCells))]
		public void BadCellIsReportedWithItsName(Func<object> read, Type error, string message)
		{
			var e = Record.Exception(read);
			// IsType requires the exact exception type, not a subclass of it.
			Assert.IsType(error, e);
			Assert.Equal(message, e.Message);
		}

		[Theory]
		[InlineData(1, "A7")]
		[InlineData(28, "AB7")]
		public void CellNumberNamesTheColumnInLetters(int column, string cell)
		{
			// Column 28 is 1 x 26 + 2, which gives the letters A and then B.
			Assert.Equal(cell, ExcelWorkbookExtensions.CellNumber(column, 7));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(703)]
		public void ColumnOutOfRangeHasNoName(int column)
		{
			// 703 is one past 702, which is ZZ, the last column with a two-letter name.
			Assert.Throws<ArgumentException>(() => ExcelWorkbookExtensions.ColumnNumber(column));
		}
	}
}
