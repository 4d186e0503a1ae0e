/*
 * Writes a spreadsheet package as a zip archive into the caller's stream, with five XML parts:
 * content types, package relationships, workbook relationships, the workbook and one worksheet.
 * The workbook names a single sheet, linked through the id rId1 to sheet1.xml. The worksheet holds
 * a header row built from the column headers, then one row per table row. Small helpers build the
 * repeated XML shapes, and Add serializes each element into its own zip entry.
 */
using System.IO.Compression;
using System.Xml.Linq;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.Core.Export;

/// <summary>Writes a minimal XLSX workbook from a detached result table.
/// </summary>
internal sealed class ResultsWorkbookWriter : IResultsWorkbookWriter
{
    private const string WorkbookPath = "xl/workbook.xml";
    private const string WorksheetPath = "xl/worksheets/sheet1.xml";
    private const string ContentTypePrefix =
        "application/vnd.openxmlformats-officedocument.spreadsheetml.";

    private static readonly XNamespace Sheet =
        "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace Relationships =
        "http://schemas.openxmlformats.org/package/2006/relationships";
    private static readonly XNamespace Office =
        "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace ContentTypes =
        "http://schemas.openxmlformats.org/package/2006/content-types";

    public void Write(
        Stream destination,
        string sheetName,
        MemberResultsTable table)
    {
        // leaveOpen keeps the caller's stream usable after this archive is disposed at the end of
        // Write, which is when the zip is finished.
        using var package = new ZipArchive(
            destination,
            ZipArchiveMode.Create,
            leaveOpen: true);
        // The Default entry types every .rels part, and each Override gives the workbook or the
        // sheet its type; Override prefixes the path with "/".
        Add(
            package,
            "[Content_Types].xml",
            new XElement(ContentTypes + "Types",
                new XElement(ContentTypes + "Default",
                    new XAttribute("Extension", "rels"),
                    new XAttribute(
                        "ContentType",
                        "application/vnd.openxmlformats-package" +
                        ".relationships+xml")),
                Override(WorkbookPath, "sheet.main"),
                Override(WorksheetPath, "worksheet")));
        Add(
            package,
            "_rels/.rels",
            Relationship(
                "officeDocument",
                WorkbookPath));
        Add(
            package,
            "xl/_rels/workbook.xml.rels",
            Relationship(
                "worksheet",
                "worksheets/sheet1.xml"));
        // The sheet's r:id of rId1 must equal the Id that Relationship writes into
        // workbook.xml.rels, or the sheet cannot be resolved.
        Add(
            package,
            WorkbookPath,
            new XElement(Sheet + "workbook",
                new XAttribute(XNamespace.Xmlns + "r", Office),
                new XElement(Sheet + "sheets",
                    new XElement(Sheet + "sheet",
                        new XAttribute("name", sheetName),
                        new XAttribute("sheetId", 1),
                        new XAttribute(Office + "id", "rId1")))));
        Add(
            package,
            WorksheetPath,
            new XElement(Sheet + "worksheet",
                new XElement(Sheet + "sheetData",
                    new XElement(Sheet + "row",
                        table.Columns.Select(column => Text(
                            column.Header))),
                    table.Rows.Select(row => new XElement(
                        Sheet + "row",
                        row.Cells.Select(Cell))))));
    }

    private static XElement Cell(ResultsCell cell)
    {
        // A finite number becomes a value cell, and the conditional maps -0.0 to a positive 0 so
        // it is not written as "-0". NaN, infinities and missing numbers fall through to the text,
        // so a NaN number with Text "n/a" becomes the inline string "n/a". A null cell, or one
        // with empty text, becomes an empty c element.
        return cell is { Number: { } number }
                && double.IsFinite(number)
            ? new XElement(
                Sheet + "c",
                new XElement(
                    Sheet + "v",
                    number == 0 ? 0 : number))
            : string.IsNullOrEmpty(cell?.Text)
                ? new XElement(Sheet + "c")
                : Text(cell.Text);
    }

    /// <summary>
    /// Inline strings keep text inside the sheet, so no shared-strings part is needed;
    /// xml:space="preserve" keeps leading and trailing spaces.
    /// </summary>
    private static XElement Text(string value) =>
        new(Sheet + "c",
            new XAttribute("t", "inlineStr"),
            new XElement(Sheet + "is",
                new XElement(Sheet + "t",
                    new XAttribute(XNamespace.Xml + "space", "preserve"),
                    value)));

    private static XElement Override(
        string path,
        string partType) =>
        new(ContentTypes + "Override",
            new XAttribute("PartName", "/" + path),
            new XAttribute(
                "ContentType",
                ContentTypePrefix + partType + "+xml"));

    /// <summary>
    /// Each rels part holds exactly one relationship, always with Id rId1; the type "worksheet"
    /// yields the Office namespace followed by "/worksheet".
    /// </summary>
    private static XElement Relationship(
        string type,
        string target) =>
        new(Relationships + "Relationships",
            new XElement(Relationships + "Relationship",
                new XAttribute("Id", "rId1"),
                new XAttribute("Type", Office.NamespaceName + "/" + type),
                new XAttribute("Target", target)));

    /// <summary>
    /// Each entry stream is disposed before the next CreateEntry, because an archive in Create mode
    /// allows only one open entry at a time.
    /// </summary>
    private static void Add(
        ZipArchive package,
        string path,
        XElement document)
    {
        using Stream stream = package.CreateEntry(path).Open();
        document.Save(stream, SaveOptions.DisableFormatting);
    }
}
