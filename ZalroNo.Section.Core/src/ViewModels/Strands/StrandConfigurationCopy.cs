/*
 * Builds the English text for a strand configuration pane: fixed labels, tips, headings and
 * file-dialog filters as constants, and messages that take counts, sizes and file names as static
 * methods. Count-taking methods choose singular or plural wording from the number given, and many
 * build on Strands or Circles so that counts read the same everywhere. Millimetre values pass
 * through the private Whole or Mm helpers, so every message formats lengths with the same patterns
 * and the same format provider.
 */
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The words the strands pane says with, gathered here so they can be reviewed in one place
/// rather than read off the controls they happen to label.
/// </summary>
public static class StrandConfigurationCopy
{
   public const string WindowTitle = "Strand configurations";
   public const string Calculating = "Calculating";
   public const string Entry = "Configurations...";
   public const string EntryTip = "Save, load, import or export strand configurations, or paste strand positions from Excel. Ctrl+V in the table pastes too.";
   public const string ListHeading = "Configurations";
   public const string EmptyHeading = "No strand configurations yet";
   public const string SaveTheTable = "Save the table as a configuration...";
   public const string SaveHeading = "Save the table as a configuration";
   public const string NothingInTheTable = "Add strands to the table first.";
   public const string RefusedHeading = "Refused here";
   public const string Rename = "Rename";
   public const string Delete = "Delete";
   /// <summary>
   /// Holds the same text as Rename but is a separate constant, so changing one leaves the other as
   /// it is.
   /// </summary>
   public const string RenameCommit = "Rename";
   public const string Cancel = "Cancel";
   public const string Close = "Close";
   public const string Back = "Back";
   public const string Save = "Save";
   /// <summary>
   /// These five refusal phrases are lower case with no full stop, unlike the headings and notes
   /// around them, so they read as fragments inside a longer line rather than as sentences.
   /// </summary>
   public const string Outside = "outside the section";
   public const string InAVoid = "in a void";
   public const string NoCover = "too close to the face";
   public const string Overlaps = "overlaps another strand";
   public const string TooClose = "too close to another strand";
   public const string AddBesideOption = "Add beside the strands in the table";
   public const string EmptyNote = "Save the strands in the table as one, import a file a colleague sent you, or paste strand positions copied from Excel.";
   public const string ImportNote = "They land in the table as if typed in, and the configuration stays as it is.";
   public const string ImportFromFile = "Import from file...";
   public const string ImportFromFileTip = "Reads an ZalroNo .aslib file into your saved configurations, or a CSV of strand positions in mm to preview here.";
   public const string ExportToFile = "Export to file...";
   public const string ExportToFileTip = "Writes your saved configurations to one .aslib file for a colleague, or the chosen configuration to a CSV for Excel.";
   public const string PasteRows = "Paste from Excel";
   public const string PasteRowsTip = "Reads one strand per row, copied from Excel: across, then up from the bottom-left corner as the arrows show, in mm, and an optional strand size.";
   public const string ImportFileTitle = "Import strand configurations";
   /// <summary>
   /// The filter alternates a label and its patterns, separated by |, with ; between patterns in
   /// one entry. The first entry accepts all three extensions at once, and the next two narrow the
   /// choice to one type.
   /// </summary>
   public const string ImportFileFilter = "Strand configurations (*.aslib, *.csv, *.txt)|*.aslib;*.csv;*.txt|ZalroNo library (*.aslib)|*.aslib|CSV (*.csv)|*.csv";
   public const string ExportFileTitle = "Export strand configurations";
   public const string ExportFileFilter = "ZalroNo library, every saved configuration (*.aslib)|*.aslib|CSV, the chosen configuration (*.csv)|*.csv";
   public const string ExportFileName = "strand-configurations.aslib";
   public const string Pasted = "Pasted rows";
   public const string SizeColumn = "a strand size";
   public const string AcrossColumn = "a position across";
   public const string UpColumn = "a height";
   public const string MissingCoordinate = "Needs a position across and a height, in mm.";
   public const string UnreadHeading = "Rows Section could not read";
   public const string NothingOnTheClipboard = "The clipboard holds no strand rows. Copy the two position columns in Excel, then paste again.";
   public const string NothingToExport = "There is no saved configuration to write. Save one first, or choose CSV to write the one shown.";
   public const string NothingChosenToExport = "Choose a configuration in the list first, then export it to a CSV.";
   public const string CsvTakesSingleStrands = "A CSV holds one strand per row, and this configuration has slab layers or tendons of several strands. Export it as an .aslib file instead.";
   public const string Discard = "Discard";
   public const string ReadFromDrawing = "Read from a drawing...";
   public const string ReadFromDrawingTip = "Reads the circles on a DWG or DXF drawing as strands, on the layers you choose, and previews them here.";
   public const string ReadDrawingTitle = "Read strands from a drawing";
   public const string DrawingLayersHeading = "Strands are the circles on";
   public const string UnitHeading = "Drawing unit";
   public const string UnsizedHeading = "Circles of no strand size";
   public const string NoLayerChosen = "Tick the layer that holds the strands.";
   public const string PlacedByTheCircles = "The drawing has no section outline round these circles, so they are placed by their own bottom centre on this section's bottom centre. Check their heights in the preview.";
   public const string OutlinesHeading = "Section outline";
   public const string ReadsUnsized = "Read them as strands of";

   /// <summary>
   /// Only a count of exactly 1 takes the singular. 0 gives "0 strands", 3 gives "3 strands", and a
   /// negative count falls into the plural form.
   /// </summary>
   public static string Strands(int count)
   {
      return count == 1 ? "1 strand" : $"{count} strands";
   }

   /// <summary>
   /// For example, Detail(4, "X") returns "4 strands, made for X".
   /// </summary>
   public static string Detail(int strands, string madeFor)
   {
      return Strands(strands) + ", made for " + madeFor;
   }

   public static string RefusedCount(int refused)
   {
      return $"{refused} refused here";
   }

   /// <summary>
   /// "All" is chosen only when fit equals total. (5, 5) gives "All 5 strands fit this section.",
   /// while (3, 5) gives "3 of 5 strands fit this section.". (0, 0) also takes the "All" form.
   /// </summary>
   public static string FitLine(int fit, int total)
   {
      return fit == total
         ? $"All {Strands(total)} fit this section."
         : $"{fit} of {Strands(total)} fit this section.";
   }

   public static string TableLine(int count, string section)
   {
      return Strands(count) + " in the table, on " + section + ".";
   }

   /// <summary>
   /// True gives the layers wording and false the single-strand wording, so each sentence names
   /// both the configuration's kind and the section's opposite kind.
   /// </summary>
   public static string OtherArm(bool configurationIsLayers)
   {
      return configurationIsLayers
         ? "Made of slab strand layers; this section takes single strands."
         : "Made of single strands; this section takes slab strand layers.";
   }

   public static string ReplaceOption(int count)
   {
      return count == 1
         ? "Replace the strand in the table"
         : $"Replace the {count} strands in the table";
   }

   public static string Apply(int count)
   {
      return count == 1 ? "Apply 1 strand" : $"Apply {count} strands";
   }

   /// <summary>
   /// The circles flag switches only the noun, from row to circle. The count still picks singular
   /// or plural, so (1, true) gives "1 circle not read" and (2, false) gives "2 rows not read".
   /// </summary>
   public static string UnreadCount(int count, bool circles)
   {
      return count == 1
         ? (circles ? "1 circle not read" : "1 row not read")
         : (circles ? $"{count} circles not read" : $"{count} rows not read");
   }

   public static string RowLabel(int row)
   {
      return $"Row {row}";
   }

   public static string TooManyColumns(int count)
   {
      return $"{count} columns. Section reads across, up and an optional strand size, in that order; remove the other columns or name them in a header row.";
   }

   /// <summary>
   /// The column text completes "as ...", so it must be a phrase that starts with an article, such
   /// as SizeColumn, AcrossColumn or UpColumn. The cell text is quoted exactly as given.
   /// </summary>
   public static string NotANumber(string column, string cell)
   {
      return $"Section cannot read \"{cell}\" as {column}. Write a number in mm, such as 45 or 45,5.";
   }

   public static string UnknownSize(double size_mm)
   {
      // The list of known sizes is fixed text here and is not derived from any size table.
      return Mm(size_mm) + " mm is not a strand size Section knows. Use 9.3, 11.0, 12.5, 12.9, 15.2 or 15.7.";
   }

   public static string BetweenSizes(double size_mm, double smaller_mm, double larger_mm)
   {
      return $"{Mm(size_mm)} mm lies halfway between the {Mm(smaller_mm)} and {Mm(larger_mm)} mm strands, so Section cannot tell which it is. Write the strand size this row stands for.";
   }

   /// <summary>
   /// Lowercases only the first character of first and keeps the rest from index 1, so first must
   /// hold at least one character or first[0] throws. For example, OtherSize(15.2, "Row 2", 12.5)
   /// gives "15.2 mm, where row 2 is 12.5 mm. ..."
   /// </summary>
   public static string OtherSize(double size_mm, string first, double firstSize_mm)
   {
      return $"{Mm(size_mm)} mm, where {char.ToLowerInvariant(first[0])}{first[1..]} is {Mm(firstSize_mm)} mm. One configuration holds one strand size; put this size in a file of its own.";
   }

   public static string CircleLabel(int circle)
   {
      return $"Circle {circle}";
   }

   public static string Circles(int count)
   {
      return count == 1 ? "1 circle" : $"{count} circles";
   }

   public static string SizeOption(double diameter_mm)
   {
      return Mm(diameter_mm) + " mm";
   }

   /// <summary>
   /// Outline sizes go through Whole, so they show at most one decimal. For example, (400, 250.04,
   /// 6) gives "400 × 250 mm, 6 circles".
   /// </summary>
   public static string OutlineOption(double width_mm, double height_mm, int circles)
   {
      return $"{Whole(width_mm)} × {Whole(height_mm)} mm, {Circles(circles)}";
   }

   public static string ChooseAnOutline(int outlines)
   {
      return $"The ticked circles lie in {outlines} section outlines. Choose the one that is this section; only its circles are read.";
   }

   public static string InAnotherOutline(int circles)
   {
      return circles == 1 ? "1 circle in another outline, not read." : $"{circles} circles in another outline, not read.";
   }

   public static string InNoOutline(int circles)
   {
      return circles == 1 ? "1 circle in no section outline, not read." : $"{circles} circles in no section outline, not read.";
   }

   /// <summary>
   /// Both the verb and the pronoun follow the count. 1 gives "1 circle lies ... so it is not
   /// read", and any other count gives "lie" and "they are".
   /// </summary>
   public static string InAnOutlineThatDoesNotClose(int circles)
   {
      return $"{Circles(circles)} {(circles == 1 ? "lies" : "lie")} in an outline that does not close, so {(circles == 1 ? "it is" : "they are")} not read. Close the outline in the drawing, then read it again.";
   }

   public static string PlacedByAnOutlineOfAnotherSize(string fileName, double width_mm, double height_mm)
   {
      return $"This outline of {fileName} is {Whole(width_mm)} × {Whole(height_mm)} mm and this section is not, so the outline is placed by its bottom centre on this section's bottom centre.";
   }

   public static string CircleNotAStrandSize(double measured_mm)
   {
      return Mm(measured_mm) + " mm is not a strand size. Tick the box under the layers to read it as one.";
   }

   public static string CircleBetweenSizes(double measured_mm, double smaller_mm, double larger_mm)
   {
      return $"{Mm(measured_mm)} mm lies halfway between the {Mm(smaller_mm)} and {Mm(larger_mm)} mm strands. Tick the box under the layers to read it as one size.";
   }

   /// <summary>
   /// Each group becomes one sentence, and the sentences are joined by spaces. A group with a
   /// non-null TwoSizes matches the positional pattern and is described as lying between those two
   /// sizes; a null TwoSizes falls to the not-a-strand-size wording. The ending then depends on
   /// readAs_mm. For example, [(13.0, 2, null)] with 12.5 gives "2 circles of 13.0 mm are not
   /// strand sizes. They are read as 12.5 mm strands." An empty list leaves only the ending, with
   /// its leading space.
   /// </summary>
   public static string UnsizedCircles(IReadOnlyList<(double Diameter_mm, int Count, (double, double)? TwoSizes)> groups, double? readAs_mm)
   {
      string groupsText = string.Join(" ", groups.Select(
         g => g.TwoSizes is var (smaller, larger)
            ? $"{Circles(g.Count)} of {Mm(g.Diameter_mm)} mm {(g.Count == 1 ? "lies" : "lie")} halfway between the {Mm(smaller)} and {Mm(larger)} mm strands."
            : $"{Circles(g.Count)} of {Mm(g.Diameter_mm)} mm {(g.Count == 1 ? "is not a strand size" : "are not strand sizes")}."));

      string ending = readAs_mm is double size
         ? " They are read as " + Mm(size) + " mm strands."
         : " They are not read.";

      return groupsText + ending;
   }

   public static string PlacedAsDrawn(string fileName)
   {
      return "Placed as drawn: this section was imported from " + fileName + ".";
   }

   public static string PlacedByTheOutline(string fileName)
   {
      return "This section was not imported from " + fileName + ", so the drawing's outline is placed by its bottom centre on this section's bottom centre.";
   }

   public static string DrawingNotRead(string fileName, string problem)
   {
      return fileName + " was not read. " + problem;
   }

   public static string NoCircles(string fileName)
   {
      // The 32 mm limit is fixed text in this message.
      return fileName + " holds no circles Section can read as strands. Draw each strand as a circle up to 32 mm across, then read the drawing again.";
   }

   public static string IncomingDetail(int strands)
   {
      return Strands(strands) + ", not saved";
   }

   public static string NoRowsRead(string fileName)
   {
      return fileName + " holds no rows of strands. Each row needs a position across and a height in mm, split by a semicolon, comma or tab.";
   }

   public static string FileNotRead(string fileName)
   {
      return fileName + " could not be read. Check that it is still there and that you may open it, then import it again.";
   }

   public static string CsvWritten(string name, int strands, string fileName)
   {
      return $"Wrote \"{name}\" to {fileName}, {Strands(strands)}, one per row.";
   }

   public static string CsvNotWritten(string fileName)
   {
      return fileName + " was not written. Close it if Excel has it open, then export again.";
   }

   /// <summary>
   /// The "0.#" pattern keeps the whole part and at most one rounded decimal, and drops a zero
   /// decimal. 400 gives "400", 12.7 gives "12.7" and 250.04 gives "250". The decimal separator
   /// comes from DisplayDecimals.TextNumberFormat.
   /// </summary>
   private static string Whole(double value)
   {
      return value.ToString("0.#", DisplayDecimals.TextNumberFormat);
   }

   /// <summary>
   /// The "0.0##" pattern always shows one decimal and up to three. 15 gives "15.0", 12.5 gives
   /// "12.5" and 9.3456 gives "9.346". This is why sizes read as "15.0 mm" rather than "15 mm".
   /// </summary>
   private static string Mm(double value)
   {
      return value.ToString("0.0##", DisplayDecimals.TextNumberFormat);
   }
}
