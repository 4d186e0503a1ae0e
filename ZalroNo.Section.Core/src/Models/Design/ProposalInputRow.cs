namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// A line in the "what was used" expander — what the design actually worked with.
/// </summary>
/// 
/// <remarks>
/// <para>
/// Strings, because every member of this trail shows its value as-is: a value the engineer typed never
/// passes through a unit conversion the table would hide it behind.
/// </para>
/// </remarks>
public sealed record ProposalInputRow(string Label, string Value, string Unit);
