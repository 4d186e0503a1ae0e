using System.Windows;

namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>
/// The drawn size of a diagram label's text.
/// </summary>
public delegate Size MeasureLabel(string text);
