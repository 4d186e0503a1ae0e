using System.Diagnostics;
using System.Globalization;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.Core.Localization;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One placed piece's name: the sentence a warning reads with, the bare noun a list counts
/// with (a one-piece list has its own length and a three-piece list its
/// own), and the coordinates the same noun appears with in this state.
/// </summary>
public readonly record struct PlacementPieceLabel(string Text, string Noun, string Place)
{
    /// <summary>
    /// The noun pluralised — "1 strand" but "3 strands". The length goes into
    /// the sentence rather than hard-coding a plural.
    /// </summary>
    public string Plural(int count) => count == 1 ? Noun : Noun + "s";
}

/// <summary>
/// Names the placed pieces a validation notice refers to, from the state that holds them — see
/// <see cref="PlacementPieceLabel"/>. One instance serves one advance's notice list: the bar
/// coordinates and layer depths it reads all come from the single
/// <see cref="SectionBuildInputs"/> it was built from.
/// </summary>
/// <remarks>
/// Each element type reproduces the wording its typed message carried
/// — "bar at (x, y)", "layer
/// at …", "strand at (x, y)", "tendon layer at …" — except the shear links, which are one
/// piece among many and so carry a sentence of their own. The coordinates a concrete bar or
/// strand is placed at are quoted as they stand, in the 2D Y-down convention; a layer's depth
/// is worded through the active convention.
///
/// The reference shear links read as "the shear links" rather than by spacing: spacing is a
/// pitch between links, not where any one of them is.
/// </remarks>
public sealed record PlacementPieceLabels(
    ReinforcementState Reinforcement,
    SlabReinforcementState Slab,
    PrestressingState Prestressing,
    double SectionHeight_mm,
    CoordinateConvention Convention)
{
    /// <summary>
    /// Builds the labels from the <see cref="SectionBuildInputs"/> the engines ran on; the
    /// section's overall height is what a layer's face is read against, and the
    /// active convention is how every depth is displayed.
    /// </summary>
    public static PlacementPieceLabels For(
        SectionBuildInputs inputs, CoordinateConvention convention) =>
        new(inputs.Reinforcement, inputs.SlabReinforcement, inputs.Prestressing,
            inputs.Geometry.OverallHeight, convention);

    /// <summary>
    /// The label for a placed piece, or a thrown exception when <paramref name="id"/> is not
    /// among them — every id a notice carries came from these same slices, so being absent is
    /// a bug in the projection that ran the engine, not an unrecognized shape.
    /// </summary>
    public PlacementPieceLabel Of(Guid id, ElementKind kind)
    {
        // Links are answered before any id lookup, so the id is not consulted for them. Place
        // stays empty because no single link has a position.
        if (kind == ElementKind.Link)
            return new PlacementPieceLabel(
                "the shear links", ReinforcementValidationStrings.PieceNoun(kind), "");

        // Slices are searched in this order: bars, slab layers, discrete strands, smeared strand
        // layers. The first match decides the wording.
        if (Reinforcement.Bars.FirstOrDefault(b => b.Id == id) is { } bar)
        {
            // Coordinates are quoted raw in Y-down to one decimal, whatever the convention. For
            // example, x 12.34 and y 70 read "(12.3, 70.0) mm".
            var point = Point(bar.X, bar.Y);
            // The invariant culture keeps the decimal separator the same on every machine.
            var diameter =
                DisplayFormat.AsBarDiameter(bar.Diameter, CultureInfo.InvariantCulture);
            return new PlacementPieceLabel($"Ø{diameter} bar at {point}", Noun: "bar", point);
        }

        // A slab layer has no point, only a depth, and that depth is worded through the active
        // convention.
        if (Slab.Layers.FirstOrDefault(l => l.Id == id) is { } layer)
        {
            var depth = Depth(layer.Depth_Y_mm);
            return new PlacementPieceLabel($"layer at {depth}", Noun: "layer", depth);
        }

        // A concrete strand carries a point; a smeared slab strand carries a depth.
        if (Prestressing.Layout is DiscreteStrands discrete
            && discrete.Strands.FirstOrDefault(s => s.Id == id) is { } strand)
        {
            var point = Point(strand.X, strand.Y);
            // The noun comes from the kind passed in, not from the layout, so the wording follows
            // the caller's kind.
            var noun = ReinforcementValidationStrings.PieceNoun(kind);
            return new PlacementPieceLabel($"{noun} at {point}", noun, point);
        }

        if (Prestressing.Layout is SmearedSlabStrands smeared
            && smeared.Layers.FirstOrDefault(l => l.Id == id) is { } smearedLayer)
        {
            var depth = Depth(smearedLayer.Depth_Y_mm);
            // The suffix goes after the piece noun, so Plural adds its "s" to "layer" rather than
            // to the noun.
            var noun = ReinforcementValidationStrings.PieceNoun(kind) + " layer";
            return new PlacementPieceLabel($"{noun} at {depth}", noun, depth);
        }

        // An unknown id throws rather than yielding an empty label, so a missing name cannot reach
        // a notice unnoticed.
        throw new InvalidOperationException(
            $"Placed piece {id} ({kind}) was not found in bars, slab layers, discrete strands, or " +
            "slab strand layers. Every id reaching a label came from these slices, so this is a bug in the projection, not a piece that legitimately has no name.");
    }

    /// <summary>
    /// <see cref="Of"/>, with a slab layer's face word in front where the count is one band's:
    /// "Top layer at 70.0 mm", "Second layer from top at 110.0 mm" — a stack
    /// read by position reads each layer's own word, not a generic "layer". A concrete piece has
    /// no face, so its label is returned as it is.
    /// </summary>
    public string WithFace(Guid id, ElementKind kind)
    {
        // Of runs first, so an unknown id throws there before any face lookup. DepthOf is reached
        // only when IsSmearedLayer is true, which keeps its throwing arms unreachable.
        var label = Of(id, kind);
        return IsSmearedLayer(id)
            ? $"{SlabReinforcementLayerProjection.FaceOf(DepthOf(id), SectionHeight_mm)} {label.Text}"
            : label.Text;
    }

    /// <summary>
    /// This must cover exactly the slices DepthOf reads. A layered layout added to one has to be
    /// added to the other.
    /// </summary>
    private bool IsSmearedLayer(Guid id)
    {
        // A slab reinforcement layer or a smeared strand layer; a bar or a discrete strand
        // has no face.
        if (Slab.Layers.Any(l => l.Id == id))
            return true;
        return Prestressing.Layout is SmearedSlabStrands smeared
            && smeared.Layers.Any(l => l.Id == id);
    }

    /// <summary>
    /// Slab layers are checked before strand layers, the same order Of uses.
    /// </summary>
    private double DepthOf(Guid id) =>
        Slab.Layers.FirstOrDefault(l => l.Id == id) is { } layer
            ? layer.Depth_Y_mm
            : Prestressing.Layout switch
            {
                SmearedSlabStrands smeared =>
                    smeared.Layers.First(l => l.Id == id).Depth_Y_mm,
                DiscreteStrands => throw new UnreachableException(
                    $"{nameof(DepthOf)}({id}) reached the smeared-layer arm but {nameof(Prestressing)}.{nameof(PrestressingState.Layout)} is discrete " +
                    "strands - the caller's IsSmearedLayer guard should have prevented this."),
                _ => throw new UnreachableException(
                    $"{Prestressing.Layout.GetType().Name} is a prestress layout with no {nameof(DepthOf)} arm."),
            };

    /// <summary>
    /// Unlike Point, a depth is converted through the active convention before it is shown.
    /// </summary>
    private string Depth(double depthY_mm) =>
        ReinforcementValidationStrings.DepthPhrase(Convention, depthY_mm);

    /// <summary>
    /// A concrete piece's position: its 2D Y-down coordinates, to one decimal, in millimetres.
    /// </summary>
    private static string Point(double x_mm, double y_mm) =>
        string.Create(
            CultureInfo.InvariantCulture,
            $"({x_mm:F1}, {y_mm:F1}) mm");
}
