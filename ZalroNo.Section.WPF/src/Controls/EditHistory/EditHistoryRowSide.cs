namespace ZalroNo.Section.WPF.Controls.EditHistory;

/// <summary>Which side of the cursor's applied history a committed-row pane shows.</summary>
public enum EditHistoryRowSide
{
    /// <summary>Committed undone edits past the cursor.</summary>
    Ahead,
    /// <summary>The applied edits up to the cursor, including a manual baseline.</summary>
    Current,
    /// <summary>Committed edits before a manual baseline.</summary>
    Behind,
}
