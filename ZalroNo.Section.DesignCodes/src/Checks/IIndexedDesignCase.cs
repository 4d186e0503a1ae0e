namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>A design case that knows its index among the cases.</summary>
internal interface IIndexedDesignCase {
    /// <summary>
    /// This is the case's position among the cases, carried on the case itself.
    /// </summary>
    int CaseIndex { get; }
}
