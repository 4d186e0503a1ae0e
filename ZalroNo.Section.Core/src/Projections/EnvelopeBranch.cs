namespace ZalroNo.Section.Core.Projections;

/// <summary>Which branch of the capacity envelope a point lies on.</summary>
public enum EnvelopeBranch {
    /// <summary>
    /// There are only two branches, so every envelope point is given one of these.
    /// </summary>
    CompressionControlled,
    TensionControlled,
}
