namespace ZalroNo.Section.WPF.Controls;

/// <summary>One bar's label in a section preview: its text and where it sits, in section coordinates (mm).</summary>
internal sealed record BarLabelData(double X, double Y, string Text);
