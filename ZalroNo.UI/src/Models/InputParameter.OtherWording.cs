namespace ZalroNo.UI.Models;

/// <summary>
/// A labelled input value of a calculation.
/// </summary>
public sealed record InputParameter(string Label, string Value);
