namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The range one gene can take, inclusive at both ends.</summary>
public sealed record GeneBound(string Name, int Lower, int Upper)
{
    /// <summary>Whether the gene has a single value.</summary>
    public bool IsPinned => Lower == Upper;
}
