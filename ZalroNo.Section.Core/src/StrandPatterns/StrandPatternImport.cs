global using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Materials.Services.PersistedLibraries;

namespace ZalroNo.Section.Core.StrandPatterns;

/// <summary>What importing a strand pattern library file did to the library.</summary>
public abstract record StrandPatternImport
{
    /// <summary>
    /// A private constructor means only the nested records can derive, so switches over the shown
    /// cases see every case.
    /// </summary>
    private StrandPatternImport()
    {
    }

    /// <summary>The file was not taken, and why.</summary>
    public sealed record Refused(ZalroNoLibraryRefusal Reason) : StrandPatternImport;

    /// <summary>What resolving what was delivered cost: how many patterns -- not how many strands, one pattern can carry
    /// any number of strands -- were added, how many replaced one already here, and how many could not be read.</summary>
    public sealed record Merged : StrandPatternImport
    {
        /// <summary>
        /// These count patterns. Added and Updated are kept apart because a replaced pattern is not
        /// a new one.
        /// </summary>
        public required int Added { get; init; }

        public required int Updated { get; init; }

        public required int CouldNotBeRead { get; init; }

        /// <summary>Whether what resolving leaves behind reached its file. When it did not, the patterns exist for the
        /// running application and for nothing after it: saying how many were added and saying nothing else would promise
        /// the person they persist.</summary>
        public required bool Landed { get; init; }
    }
}
