namespace ZalroNo.Section.WPF.Controls
{
    /// <summary>
    /// Table is the first member, so it is the default value.
    /// </summary>
    public enum CodeFigureKind
    {
        /// <summary>Standard content-width table frame.</summary>
        Table,

        /// <summary>Full content-paragraph-width table frame.</summary>
        WideTable,

        /// <summary>Drawing frame using the code report's diagram figure language.</summary>
        Diagram
    }
}
