using System.Collections.Immutable;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>Who set the transfer age.</summary>
public enum TransferAgeSetBy {
    /// <summary>The app set it.</summary>
    AppDefault,

    /// <summary>The engineer entered this age.</summary>
    Engineer,
}

/// <summary>Who set the transfer basis.</summary>
public enum TransferBasisSetBy {
    /// <summary>
    /// The same as TransferAgeSetBy, plus Drawing for a basis taken from a drawing.
    /// </summary>
    AppDefault,
    Drawing,
    Engineer,
}
