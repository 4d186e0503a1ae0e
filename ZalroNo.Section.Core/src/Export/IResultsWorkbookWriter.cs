using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.Core.Export;

/// <summary>Writes a result table out as a spreadsheet workbook.</summary>
internal interface IResultsWorkbookWriter
{
    /// <summary>Writes one sheet named <paramref name="sheetName"/> holding <paramref name="table"/>.</summary>
    void Write(Stream destination, string sheetName, MemberResultsTable table);
}
