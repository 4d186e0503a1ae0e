using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>The two axis letters for the active coordinate convention, naming the section plane's horizontal and
/// vertical axes.</summary>
public sealed record DisplayAxes
{
    public required DisplayAxis Horizontal { get; init; }
    public required DisplayAxis Vertical { get; init; }
    /// <summary>
    /// Each convention always maps to one shared instance, e.g. YZ gives Horizontal Y and Vertical
    /// Z.
    /// </summary>
    public static DisplayAxes For(CoordinateConvention convention) => ByConvention.For(convention);

    // The XML subscript letters, for the engine report texts; LaTeX wrapping is applied at the Check-screen markup
    // boundary.
    public SectionAxisLetters Letters => new(Horizontal.Subscript, Vertical.Subscript);

    /// <summary>Readable axis symbols per supported convention.</summary>
    private static readonly ConventionMap ByConvention = new()
    {
        YZ = new DisplayAxes { Horizontal = new() { Letter = "Y" }, Vertical = new() { Letter = "Z" } },
        XY = new DisplayAxes { Horizontal = new() { Letter = "X" }, Vertical = new() { Letter = "Y" } },
    };

    /// <summary>Private lookup record; an unsupported convention fails instead of silently inheriting another
    /// convention's axis letters.</summary>
    private sealed record ConventionMap
    {
        public required DisplayAxes YZ { get; init; }
        public required DisplayAxes XY { get; init; }

        /// <summary>
        /// A convention with no arm here throws SwitchExpressionException, so adding one needs both
        /// a new required property and a matching arm.
        /// </summary>
        public DisplayAxes For(CoordinateConvention convention) => convention switch
        {
            CoordinateConvention.YZ => YZ,
            CoordinateConvention.XY => XY,
        };
    }
}
