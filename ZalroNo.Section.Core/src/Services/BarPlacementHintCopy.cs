/*
 * Holds the fixed labels for bar placement hints and builds the row labels. Row 1 reads as the
 * bottom row and other rows by number, so RightEndOfRow(3) gives "Row 3 (right)".
 */
namespace ZalroNo.Section.Core.Services;

public static class BarPlacementHintCopy
{
  public const string BottomLeftCorner = "Bottom-left corner";
  public const string BottomRightCorner = "Bottom-right corner";
  public const string TopLeftCorner = "Top-left corner";
  public const string TopRightCorner = "Top-right corner";
  public const string SectionFull = "Section full";
  public const string MirrorOfABar = "Opposite an unpaired bar";

  public static string RightEndOfRow(int rowIndex) => rowIndex switch
  {
    1 => "Bottom row (right)",
    _ => $"Row {rowIndex} (right)",
  };

  public static string GapInRow(int rowIndex) => rowIndex switch
  {
    1 => "Bottom row gap",
    _ => $"Row {rowIndex} gap",
  };

  public static string NewRow(int rowIndex) => $"New row {rowIndex} (left)";
}
