using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Why a row carries a short-of verdict rather than a usage or a note.</summary>
public enum ShortOfAVerdict {
    /// <summary>The run could not carry the check out at all.</summary>
    CouldNotBeComputed,

    /// <summary>Fire resistance is not checked.</summary>
    FireNotChecked,
}
