using System.Windows;
using ZalroNo.UI.Visualization;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>One point's label as this frame would have drawn it, before any declutter was applied.</summary>
/// <param name="Id">Unique within the chart, <c>{series}#{index}#{n}</c> with n the site's place in the frame's list, so a corrected position can be matched back to its label.</param>
/// <param name="Desired">Where the paint put the label: its centre and measured size, in drawn-margin pixels.</param>
/// <param name="Marker">The point's own marker; empty where the series draws no marker.</param>
/// <param name="Mobility">Whether the chart may move the value off <paramref name="Desired"/>.</param>
/// <param name="Priority">The label's priority in the layout.</param>
/// <param name="MaxDriftPx">How far from <paramref name="Desired"/> the value may travel.</param>
/// <param name="Role">The label's role in the layout.</param>
internal sealed record ChartLabelSite(
	string Id,
	Rect Desired,
	Rect Marker,
	LabelMobility Mobility,
	int Priority,
	double MaxDriftPx,
	ChartLabelRole Role = ChartLabelRole.Free);
