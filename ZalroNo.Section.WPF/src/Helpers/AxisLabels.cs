using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// The axis names every chart, table header and tooltip shows, read per call from the active coordinate
/// convention (<see cref="DisplayAxes"/>): Mh is the moment about the horizontal axis, Mv about the vertical.
/// <c>_Math</c> texts carry <c>$…$</c> inline math, <c>_LaTeX</c> texts are bare LaTeX for formula headers,
/// the others plain text.
/// </summary>
public static class AxisLabels
{
    private static readonly BehaviorSubject<CoordinateConvention> Convention = new(CoordinateConvention.YZ);
    private static readonly Subject<Unit> ProjectReplaced = new();

    /// <summary>Each switch of the convention, after it is in force.</summary>
    public static IObservable<CoordinateConvention> ConventionChanged => Convention.Skip(1);

    /// <summary>Whenever the texts may read differently: a convention switch, or another project taken in.</summary>
    public static IObservable<Unit> LabelsChanged =>
        ConventionChanged.Select(_ => Unit.Default).Merge(ProjectReplaced);

    public static void SetConvention(CoordinateConvention convention)
    {
        if (Convention.Value != convention) Convention.OnNext(convention);
    }

    /// <summary>Takes the source's convention now and follows its later switches.</summary>
    public static IDisposable BindToSource(ICoordinateConventionSource source)
    {
        SetConvention(source.Current);
        return source.ConventionChanged.Subscribe(SetConvention);
    }

    /// <summary>Announces the labels again whenever the store takes in another project.</summary>
    public static IDisposable BindToStateStore(StateStore store) =>
        store.ProjectReplaced.Subscribe(_ => ProjectReplaced.OnNext(Unit.Default));

    private static DisplayAxes Axes => DisplayAxes.For(Convention.Value);

    /// <summary>The horizontal axis subscript, e.g. "y".</summary>
    public static string HorizontalAxis => Axes.Horizontal.Subscript;
    public static string VerticalAxis => Axes.Vertical.Subscript;

    public static string MomentH_Math => Inline(AxisLatex.HorizontalMoment(Convention.Value));
    public static string MomentV_Math => Inline(AxisLatex.VerticalMoment(Convention.Value));
    public static string ShearH_Math => Inline(AxisLatex.HorizontalShear(Convention.Value));
    public static string ShearV_Math => Inline(AxisLatex.VerticalShear(Convention.Value));
    public static string Axial_Math => Inline("N");

    public static string MomentH_Math_kNm => WithUnit(MomentH_Math, "kNm");
    public static string MomentV_Math_kNm => WithUnit(MomentV_Math, "kNm");
    public static string Axial_Math_kN => WithUnit(Axial_Math, "kN");

    public static string MomentH_LaTeX_kNm => LatexWithUnit(AxisLatex.HorizontalMoment(Convention.Value), "kNm");
    public static string MomentV_LaTeX_kNm => LatexWithUnit(AxisLatex.VerticalMoment(Convention.Value), "kNm");
    public static string ShearH_LaTeX_kN => LatexWithUnit(AxisLatex.HorizontalShear(Convention.Value), "kN");
    public static string ShearV_LaTeX_kN => LatexWithUnit(AxisLatex.VerticalShear(Convention.Value), "kN");
    public static string HorizontalCoordMm_LaTeX => LatexWithUnit(Axes.Horizontal.Letter, "mm");
    public static string VerticalCoordMm_LaTeX => LatexWithUnit(Axes.Vertical.Letter, "mm");

    /// <summary>Plain chart names, e.g. "My-N" under YZ.</summary>
    public static string MhN_Tab => $"M{HorizontalAxis}-N";
    public static string MvN_Tab => $"M{VerticalAxis}-N";
    public static string MhMv_Tab => $"M{HorizontalAxis}-M{VerticalAxis}";

    public static string MhN_Tab_Math => $"{MomentH_Math}-{Axial_Math}";
    public static string MvN_Tab_Math => $"{MomentV_Math}-{Axial_Math}";
    public static string MhMv_Tab_Math => $"{MomentH_Math}-{MomentV_Math}";
    public static string MhMvN_Tab_Math => $"{MomentH_Math}-{MomentV_Math}-{Axial_Math}";

    /// <summary>The capacity curve's series name on each chart.</summary>
    public static string MhN_Series => $"{MhN_Tab} capacity";
    public static string MvN_Series => $"{MvN_Tab} capacity";
    public static string MhMv_Series => $"{MhMv_Tab} capacity";

    public static InteractionChartAxes Interaction_Axes => new(
        new EnvelopeChartAxis(MomentH_Math, "kNm"),
        new EnvelopeChartAxis(MomentV_Math, "kNm"),
        new EnvelopeChartAxis(Axial_Math, "kN"));

    public static EnvelopeChartAxes MhN_Axes => new(Interaction_Axes.MomentH, Interaction_Axes.Axial);
    public static EnvelopeChartAxes MvN_Axes => new(Interaction_Axes.MomentV, Interaction_Axes.Axial);
    public static EnvelopeChartAxes MhMv_Axes => new(Interaction_Axes.MomentH, Interaction_Axes.MomentV);

    /// <summary>The held value of a slice: the Mh-N chart holds Mv, the Mv-N chart Mh, the Mh-Mv chart N.</summary>
    public static string FormatSliceMhN_Math(double mv_kNm) => Quoted(MomentV_Math, mv_kNm, "kNm");
    public static string FormatSliceMvN_Math(double mh_kNm) => Quoted(MomentH_Math, mh_kNm, "kNm");
    public static string FormatSliceMhMv_Math(double n_kN) => Quoted(Axial_Math, n_kN, "kN");

    /// <summary>The label of a contour of one held value.</summary>
    public static string FormatContourMh_Math(double mh_kNm) => Quoted(MomentH_Math, mh_kNm, "kNm");
    public static string FormatContourMv_Math(double mv_kNm) => Quoted(MomentV_Math, mv_kNm, "kNm");
    public static string FormatContourN_Math(double n_kN) => Quoted(Axial_Math, n_kN, "kN");

    /// <summary>A load case's chart tooltip: its name, its actions and its bending utilisation.</summary>
    public static string FormatTooltip(string? name, double n_kN, double mh_kNm, double mv_kNm, double? utilizationPercent) =>
        $"{Actions(name, n_kN, mh_kNm, mv_kNm)}\n{MarkerStatus.NamedUtilization(utilizationPercent)}";

    /// <summary>An SLS context point's tooltip: its name, its actions and its limit state.</summary>
    public static string FormatContextTooltip(string? name, double n_kN, double mh_kNm, double mv_kNm, string limitState) =>
        $"{Actions(name, n_kN, mh_kNm, mv_kNm)}\n{limitState}";

    /// <summary>
    /// A 3D sphere's card: the name as title, then one "label|value|unit" row a line for N, Mh and Mv, then
    /// <paramref name="extraRows"/> as given (each starting with a newline).
    /// </summary>
    public static string Format3DTooltip(string name, double n_kN, double mh_kNm, double mv_kNm, string extraRows) =>
        $"{name}\n{Axial_Math}|{n_kN.AsDesignValue()}|kN\n{MomentH_Math}|{mh_kNm.AsDesignValue()}|kNm\n"
        + $"{MomentV_Math}|{mv_kNm.AsDesignValue()}|kNm{extraRows}";

    private static string Actions(string? name, double n_kN, double mh_kNm, double mv_kNm) =>
        $"{name}\nN = {n_kN.AsDesignValue()} kN\nM{HorizontalAxis} = {mh_kNm.AsDesignValue()} kNm\n"
        + $"M{VerticalAxis} = {mv_kNm.AsDesignValue()} kNm";

    private static string Inline(string latex) => $"${latex}$";

    private static string WithUnit(string math, string unit) => $"{math} ({unit})";

    private static string LatexWithUnit(string latex, string unit) => $@"{latex}\ (\mathrm{{{unit}}})";

    private static string Quoted(string math, double value, string unit) => $"{math} = {value.AsDesignValue()} {unit}";
}
