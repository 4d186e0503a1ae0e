namespace ZalroNo.UI.Controls;

/// <summary>
/// Implemented by DataGrid row view-models whose editability depends on their own state,
/// so a single grid can mix editable and read-only rows.
/// </summary>
public interface IConditionallyReadOnlyRow
{
    /// <summary>
    /// When true, this row's cells are meant to reject editing.
    /// </summary>
    bool IsRowReadOnly { get; }
}
