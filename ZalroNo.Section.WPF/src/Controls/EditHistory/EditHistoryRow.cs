/*
 * Holds one history entry and builds its screen-reader name from the label, the optional detail,
 * the side and the saved state.
 */
namespace ZalroNo.Section.WPF.Controls.EditHistory;

/// <summary>
/// One entry of the edit history list.
/// </summary>
public sealed record EditHistoryRow(
    int Position,
    string Label,
    string Detail,
    EditHistoryRowSide Side,
    bool IsSavePoint,
    bool IsOrigin)
{
    /// <summary>
    /// Example: label "Move", detail "bar", side Current and saved gives "Move bar, current, last
    /// saved"; any other side than Ahead or Current adds no suffix.
    /// </summary>
    public string AutomationName =>
        Side switch
        {
            EditHistoryRowSide.Ahead => LabelWithDetail + ", ahead",
            EditHistoryRowSide.Current => LabelWithDetail + ", current",
            _ => LabelWithDetail,
        } + (IsSavePoint ? ", last saved" : string.Empty);

    private string LabelWithDetail =>
        string.IsNullOrEmpty(Detail) ? Label : Label + " " + Detail;
}
