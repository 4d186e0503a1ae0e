/*
 * Writes a two-column, two-row member results table to an in-memory stream with
 * ResultsWorkbookWriter, then reopens it read-only with the Open XML SDK. The test checks the
 * single sheet's name, the header row, and that figures are stored as numbers.
 */
using System.Collections.Immutable;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ZalroNo.Section.Core.Export;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.Core.Tests;

public sealed class ResultsWorkbookTests
{
    [Fact]
    public void ThePrecastResultsAreWrittenToAnXlsxWorkbook()
    {
        var table = new MemberResultsTable(
            [new TextColumn("x [m]", "Station along the member"), new TextColumn("M [kNm]", "Bending moment")],
            [
                new ResultsRow(0, 0.0, [new ResultsCell("0.00", 0.0), new ResultsCell("0.0", 0.0)]),
                new ResultsRow(1, 3.0, [new ResultsCell("3.00", 3.0), new ResultsCell("112.5", 112.5)]),
            ]);
        using var stream = new MemoryStream();

        new ResultsWorkbookWriter().Write(stream, "Transfer", table);

        // Rewound so the SDK reads the package from its start.
        stream.Position = 0;
        using var workbook = SpreadsheetDocument.Open(stream, false);
        var sheet = Assert.Single(workbook.WorkbookPart!.Workbook.Sheets!.Elements<Sheet>());
        Assert.Equal("Transfer", sheet.Name!.Value);
        var rows = workbook.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().ToList();
        // One header row plus the two data rows.
        Assert.Equal(3, rows.Count);
        // The header cells hold the column titles.
        Assert.Equal(["x [m]", "M [kNm]"], rows[0].Elements<Cell>().Select(c => c.InnerText));
        // Figures are written as numbers: the mid-span moment reads back as 112.5.
        Assert.Equal("112.5", rows[2].Elements<Cell>().Last().CellValue!.Text);
    }
}
