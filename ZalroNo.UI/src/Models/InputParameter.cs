using System.Windows;

namespace ZalroNo.UI.Models;

/// <summary>
/// Represents an input parameter used in calculations.
/// </summary>
public sealed record InputParameter(string Label, string Value);
