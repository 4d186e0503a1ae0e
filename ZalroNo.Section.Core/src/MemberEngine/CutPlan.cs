using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.Core.State;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// Whether a member and its cut blocks can run together, and what they run as.
/// </summary>
/// <param name="Length_m">The member's length, in metres.</param>
/// <param name="Blocks">The blocks it is cut by.</param>
/// <param name="SlabCovering">The covering the slab left by the full-length blocks is keyed by.</param>
/// <param name="SlabCentre_m">
/// Where the slab sits across the plank's width, from its middle, in metres; zero when the
/// member runs whole.
/// </param>
/// <param name="ProfileCentre_mm">
/// The middle of the plank's width, in millimetres: the origin an across position is measured from.
/// </param>
/// <param name="StrandFootprint_m">
/// The width of a strand's footprint, in metres; zero when the member runs whole.
/// </param>
/// <param name="Sections">
/// The section each covering of cuts leaves, keyed by that covering.
/// </param>
internal sealed record CutPlan(
    double Length_m,
    ImmutableArray<CutBlock> Blocks,
    CutCovering SlabCovering,
    double SlabCentre_m,
    double ProfileCentre_mm,
    double StrandFootprint_m,
    ImmutableDictionary<CutCovering, CutSection> Sections)
{
    private const string ThePlank = "The plank";
    /// <summary>
    /// The number of decimals a millimetre position is rounded to, which is the micrometre.
    /// Rounding keeps a cut drawn exactly on a face from landing a hair inside or outside it; for
    /// example, 1200.0000000002 mm rounds to 1200 and so compares as on the face.
    /// </summary>
    private const int Micrometres = 3;

    /// <summary>The section of the slab the full-length blocks leave.</summary>
    public CutSection Slab => Sections[SlabCovering];

    /// <summary>The blocks that do not run the member's whole length.</summary>
    public ImmutableArray<CutBlock> Partial =>
        Blocks.Where(block => !block.RunsTheLengthOf(Length_m)).ToArray().ToImmutableArray();

    /// <summary>
    /// Turns a position in a section's own millimetres into metres across from the plank's middle,
    /// taking off the section's shift. For example, with ProfileCentre_mm 600, ShiftX_mm 0 and x_mm
    /// 900, the result is 0.3 m.
    /// </summary>
    public double AcrossOf(CutSection section, double x_mm) =>
        (x_mm - section.ShiftX_mm - ProfileCentre_mm) / 1000.0;

    /// <summary>The debonded lengths of each debonded strand.</summary>
    public ImmutableDictionary<System.Guid, DebondedLengths> StrandDebonding { get; init; } =
        ImmutableDictionary<System.Guid, DebondedLengths>.Empty;

    /// <summary>The debond a strand is cut to, or the default where it has none.</summary>
    public DebondedLengths DebondingOf(System.Guid strand) =>
        StrandDebonding.GetValueOrDefault(strand);

    /// <summary>What of a member's length a strand runs at, or none where a block stops or lifts it.</summary>
    public double? BondedLength_m(double x_m, double across_m, System.Guid strand) =>
        CutBlocks.BondedLength_m(Partial, Length_m, x_m, across_m, StrandFootprint_m, DebondingOf(strand));

    /// <summary>
    /// A plan for the member, or the reasons it must be refused.
    /// </summary>
    /// <param name="state">The member's own state.</param>
    /// <param name="length_m">The length to run it at, in metres.</param>
    /// <param name="blocks">The blocks the member is cut by.</param>
    public static CutPlanning Of(ApplicationState state, double length_m, ImmutableArray<CutBlock> blocks)
    {
        // Block numbers run from 1 to n. A refusal of the member as a whole names every block.
        var numbers = blocks.Select((_, index) => index + 1).ToArray().ToImmutableArray();
        // Only a plank outline takes cut blocks. A beam or strip runs only when it has none, and
        // an outline that is none of these is always refused.
        var reason = MemberOutline.Of(state.Geometry, state.MemberType) switch
        {
            null =>
                "The member runs a hollow core slab only. Set the member type to hollow core slab " +
                "and draw the plank.",
            MemberOutline.Beam => blocks.IsEmpty
                ? null
                : "A beam takes no cut blocks: only a hollow core slab is sawn along its length. " +
                  "Remove the cut blocks to run it.",
            MemberOutline.Plank => null,
            MemberOutline.Strip => blocks.IsEmpty
                ? null
                : "A slab strip takes no cut blocks: only a hollow core slab is sawn along its " +
                  "length. Remove the cut blocks to run it.",
        };
        if (reason is not null)
        {
            return new CutPlanning.Refused([new CutRefusal(numbers, reason)]);
        }

        // Each block decides which strands it cuts by their own X, so the strands must be placed
        // one by one.
        if (!blocks.IsEmpty && state.Prestressing.Layout is not DiscreteStrands)
        {
            return new CutPlanning.Refused([new CutRefusal(numbers,
                "A member with cut blocks needs its strands placed one by one, so that each block knows the " +
                "strands it cuts. Place the strands to run it.")]);
        }

        // The uncut section at no shift gives the plank's faces. Its envelope is in metres, so it
        // is turned into millimetres, and its middle is the origin that a block's FromY_m and
        // ToY_m are measured from.
        var whole = CutSection.Whole(state, 0, SawnThroughACore.Neither);
        var box = whole.Outline.Whole().Polygon.EnvelopeInternal;
        var maxX_mm = box.MaxX * 1000;
        var minX_mm = box.MinX * 1000;
        var centre_mm = (minX_mm + maxX_mm) / 2;
        // With no blocks the member runs whole: one uncut section, a slab centre of zero and a
        // footprint of zero.
        if (blocks.IsEmpty)
        {
            return new CutPlanning.Planned(new CutPlan(
                length_m, blocks, CutCovering.Uncut, 0, centre_mm, 0,
                ImmutableDictionary<CutCovering, CutSection>.Empty.Add(CutCovering.Uncut, whole)));
        }

        var plank = whole.Plank;
        var discrete = whole.Strands;
        var footprint_mm = ReinforcementOccupancy.StrandFootprint(
            state.Prestressing.System, discrete.IndividualStrandDiameter_mm).footprint_mm;

        // Where a block's cut starts and ends across the slab, to the micrometre.
        double Posting(CutBlock block) => Math.Round(centre_mm + block.FromY_m * 1000, Micrometres);
        double Far(CutBlock block) => Math.Round(centre_mm + block.ToY_m * 1000, Micrometres);

        var refusals = ImmutableArray.CreateBuilder<CutRefusal>();
        // A block may not run past the member's end.
        foreach (var block in blocks.Where(block => block.ToX_m > length_m))
        {
            refusals.Add(new CutRefusal(
                [NumberOf(blocks, block)], MemberCopy.CutBlockPastTheSlabEnd(
                    NumberOf(blocks, block), block.ToX_m, length_m)));
        }

        // A block that ends on the left face or starts on the right face counts as beside the
        // slab, not as cutting it.
        foreach (var block in blocks.Where(block => Far(block) <= minX_mm || Posting(block) >= maxX_mm))
        {
            refusals.Add(new CutRefusal(
                [NumberOf(blocks, block)], MemberCopy.CutBlockBesideTheSlab(
                    NumberOf(blocks, block), maxX_mm - minX_mm)));
        }

        // A full-length block must reach a face. Otherwise it would leave a strip standing on both
        // sides of it, and that is refused as a split. A block reaching both faces sits in both
        // lists, so it leaves keepTo_mm at or below keepFrom_mm and is refused there.
        var timbered = blocks.Where(block => block.RunsTheLengthOf(length_m)).ToList();
        var fromLeft = timbered.Where(block => Posting(block) <= minX_mm).ToList();
        var fromRight = timbered.Where(block => Far(block) >= maxX_mm).ToList();
        foreach (var block in timbered.Where(block => !fromLeft.Contains(block) && !fromRight.Contains(block)))
        {
            refusals.Add(new CutRefusal(
                [NumberOf(blocks, block)], MemberCopy.CutBlockSplitsTheSlab(NumberOf(blocks, block))));
        }

        // Later steps rely on every block lying within the length and touching the slab.
        if (refusals.Count > 0) return new CutPlanning.Refused(refusals.ToImmutable());

        // The slab kept runs from the furthest reach of the left cuts to the nearest start of the
        // right cuts, and defaults to the faces. For example, with faces at 0 and 1200, a left cut
        // to 100 and a right cut from 1050 keep 100 to 1050.
        var keepFrom_mm = fromLeft.Select(block => Far(block))
            .Append(minX_mm).Max();
        var keepTo_mm = fromRight.Select(block => Posting(block))
            .Append(maxX_mm).Min();

        // Full-length cuts from both sides that meet or overlap leave no slab standing between them.
        if (keepTo_mm <= keepFrom_mm)
        {
            return new CutPlanning.Refused(
                [new CutRefusal(NumbersOf(blocks, timbered),
                    MemberCopy.CutBlocksTakeTheWholeWidth(NumbersOf(blocks, timbered)))]);
        }

        // The slab's covering names every block that runs the member's whole length.
        var slabCovering = new CutCovering([
            ..timbered.Select(block => blocks.IndexOf(block)).Order(),
        ]);

        CutSection slab;
        // With no full-length blocks the slab is the whole plank, and it is not checked for width,
        // webs or cores here.
        if (fromLeft.Count == 0 && fromRight.Count == 0)
        {
            slab = whole;
        }
        else if (Refusal(Cores_mm(plank), keepFrom_mm, keepTo_mm) is { } refusal)
        {
            // A slab the full-length cuts leave too narrow, or short of its webs or cores, is refused outright.
            return new CutPlanning.Refused(
                [new CutRefusal(NumbersOf(blocks, timbered),
                    MemberCopy.CutBlockLeaves(NumbersOf(blocks, timbered), refusal))]);
        }
        else
        {
            slab = SlabOf(
                state, plank, discrete, footprint_mm, keepFrom_mm, keepTo_mm, minX_mm, maxX_mm,
                fromLeft.Count > 0, fromRight.Count > 0);
        }

        // The slab's own envelope, in its own shifted coordinates. This is why partial cuts are
        // placed with the slab's ShiftX_mm added.
        var pieceBox = slab.Plank.Resolve().Polygon.EnvelopeInternal;
        // The slab centre is the middle of the kept width from the plank's middle. For example,
        // keeping 100 to 1050 with the centre at 600 gives (575 − 600) / 1000 = −0.025 m. The plan
        // is built first so that PiecesOf can read its centre, footprint and blocks.
        var plan = new CutPlan(
            length_m, blocks, slabCovering, ((keepFrom_mm + keepTo_mm) / 2 - centre_mm) / 1000,
            centre_mm, footprint_mm / 1000,
            ImmutableDictionary<CutCovering, CutSection>.Empty.Add(slabCovering, slab));
        var sections = plan.Sections.ToBuilder();
        // The slab's own covering is already present and is skipped. A refused covering does not
        // stop the rest, so every refusal is gathered.
        foreach (var covering in CutBlocks.Coverings(length_m, blocks).Where(covering => !sections.ContainsKey(covering)))
        {
            // Full-length blocks are dropped here because the slab already carries their cuts.
            var named = covering.Blocks.Select(index => blocks[index])
                .Where(block => !block.RunsTheLengthOf(length_m)).ToList();
            switch (plan.PiecesOf(slab, pieceBox, named))
            {
                case CutPlan.CutPieces.Refused bars:
                    refusals.AddRange(bars.Refusals);
                    continue;
                case CutPlan.CutPieces.Cut { Section: var section }:
                    sections[covering] = section;
                    break;
            }
        }

        // The same refusal reached from several coverings is reported once.
        if (refusals.Count > 0) return new CutPlanning.Refused(refusals
            .DistinctBy(refusal => refusal.Reason).ToArray().ToImmutableArray());

        return new CutPlanning.Planned(plan with { Sections = sections.ToImmutable() });
    }

    /// <summary>The section a covering's partial blocks cut the slab into, or the reasons they cannot.</summary>
    private CutPieces PiecesOf(
        CutSection slab, Envelope slabBox, List<CutBlock> inside)
    {
        var minX_mm = slabBox.MinX * 1000;
        var maxX_mm = slabBox.MaxX * 1000;

        // Each block's span across the slab, held within the slab's faces.
        var cuts = inside.Select(block => (
                from_mm: Math.Max(minX_mm,
                    Math.Round(ProfileCentre_mm + slab.ShiftX_mm + block.FromY_m * 1000, Micrometres)),
                to_mm: Math.Min(maxX_mm,
                    Math.Round(ProfileCentre_mm + slab.ShiftX_mm + block.ToY_m * 1000, Micrometres))))
            .Where(span => span.to_mm > span.from_mm)
            .OrderBy(span => span.from_mm).ToList();
        // No partial cut reaches the slab, so the covering runs as the slab itself.
        if (cuts.Count == 0) return new CutPieces.Cut(slab);

        // The spans are sorted by start, and the sweep moves start_mm to the furthest end seen, so
        // overlapping cuts merge. For example, with faces at 0 and 1200, cuts of 300–400 and
        // 350–500 leave pieces 0–300 and 500–1200.
        var pieces = new List<(double from_mm, double to_mm)>();
        var start_mm = minX_mm;
        foreach (var span in cuts)
        {
            if (span.from_mm > start_mm) pieces.Add((start_mm, span.from_mm));
            start_mm = Math.Max(start_mm, span.to_mm);
        }

        if (maxX_mm > start_mm) pieces.Add((start_mm, maxX_mm));

        // Cuts that cover the whole width leave no piece at all.
        if (pieces.Count == 0) return new CutPieces.Refused(
            [new CutRefusal(NumbersOf(Blocks, inside), MemberCopy.CutBlocksTakeTheWholeWidth(NumbersOf(Blocks, inside)))]);

        var slabPlank = slab.Plank;
        // Each piece is judged against the slab's cores, not the whole plank's.
        var cores_mm = Cores_mm(slabPlank);
        var leaves = pieces.Select(piece => Refusal(cores_mm, piece.from_mm, piece.to_mm)).OfType<string>()
            .Select(reason => new CutRefusal(NumbersOf(Blocks, inside),
                MemberCopy.CutBlockLeaves(NumbersOf(Blocks, inside), reason)))
            .ToArray().ToImmutableArray();
        if (!leaves.IsEmpty) return new CutPieces.Refused(leaves);

        // A strand or bar stays on the pieces unless a block's cut reaches it within its footprint.
        var footprint_mm = StrandFootprint_m * 1000;
        // Strands are tested with the strand footprint and bars with their own diameter. Both are
        // in millimetres and are turned into metres for the block.
        bool OnPiece(double x_mm, double footprint_mm) =>
            !inside.Any(block => block.Cuts(AcrossOf(slab, x_mm), footprint_mm / 1000));
        var state = slab.State;
        var discrete = slab.Strands;
        var strands = discrete.Strands
            .Where(strand => OnPiece(strand.X, footprint_mm))
            .ToImmutableList();
        // A cut strand is dropped from the piece, while a cut bar refuses the covering.
        var bars = state.Reinforcement.Bars
            .Where(bar => OnPiece(bar.X, bar.Diameter))
            .ToImmutableList();

        // A block that cuts a reinforcement bar is refused rather than the bar being dropped from the piece.
        if (bars.Count < state.Reinforcement.Bars.Count)
        {
            return new CutPieces.Refused([
                new CutRefusal(
                    NumbersOf(Blocks, inside),
                    MemberCopy.CutBlockCutsABar(NumbersOf(Blocks, inside))),
            ]);
        }

        // Each piece's rings are shifted back into the slab's coordinates. This is why the strands
        // and bars are moved by zero and the plank's Origin is cleared. Whether a core is sawn is
        // judged from the first piece's start to the last piece's end.
        if (pieces.Count > 1)
        {
            // Several pieces stand side by side: the section holds each as its own outline, with the
            // strands and bars the cuts leave.
            return new CutPieces.Cut(CutSection.InPieces(
                Restranded(state, discrete, strands, bars, 0, 0).WithGeometry(
                    slabPlank with { Origin = null }),
                slab.ShiftX_mm,
                [.. pieces.Select(piece => Rings(slabPlank, minX_mm, maxX_mm, piece.from_mm, piece.to_mm)
                    .Unshifted()).Select(rings => Explicit(slabPlank, rings).Resolve())],
                SawnThroughACore.Of(slab.Sawn, cores_mm, minX_mm, maxX_mm, pieces[0].from_mm, pieces[^1].to_mm)));
        }

        // A single piece is taken as the catalogue's own cut where possible, and is clipped from
        // the outline otherwise.
        var (from_mm, to_mm) = pieces[0];

        var clipped = PublishedCut(state, slabPlank, minX_mm, maxX_mm, from_mm, to_mm)
                      ?? Clipped(slabPlank, minX_mm, maxX_mm, from_mm, to_mm);

        var cut = Restranded(state, discrete, strands, bars, clipped.ShiftX_mm, clipped.ShiftY_mm)
            .WithGeometry(clipped.Geometry);

        // The strand pattern is replaced only when the catalogue cut carried a published pattern
        // for the same profile.
        var prestressing = clipped.Prestressing;
        var piece = prestressing is null
            ? cut
            : cut with { Prestressing = cut.Prestressing with { StrandPattern = prestressing } };
        // The piece's shift adds to the slab's, so positions stay measured from the plank.
        return new CutPieces.Cut(CutSection.Whole(
            piece, slab.ShiftX_mm + clipped.ShiftX_mm,
            SawnThroughACore.Of(slab.Sawn, cores_mm, minX_mm, maxX_mm, from_mm, to_mm)));
    }

    /// <summary>
    /// The slab the full-length cuts leave standing between <c>keepFrom_mm</c> and <c>keepTo_mm</c>,
    /// with only the strands and bars whose whole footprint lies between them, where
    /// <c>footprint_mm</c> is a strand's footprint width. <c>cutFromLeft</c> and <c>cutFromRight</c>
    /// mark which of the plank's faces the cuts take off.
    /// </summary>
    static CutSection SlabOf(
        ApplicationState state, HollowCoreGeometryState plank, DiscreteStrands discrete,
        double footprint_mm, double keepFrom_mm, double keepTo_mm,
        double minX_mm, double maxX_mm, bool cutFromLeft, bool cutFromRight)
    {
        // Which cores the cuts saw through, judged from the plank's own faces.
        var sawn = SawnThroughACore.Of(SawnThroughACore.Neither, Cores_mm(plank), minX_mm, maxX_mm, keepFrom_mm, keepTo_mm);

        // A strand or bar is kept only where its whole footprint lies between the two cuts.
        bool KeptByTheCuts(double x_mm, double diameter_mm) =>
            x_mm - diameter_mm / 2 >= keepFrom_mm && x_mm + diameter_mm / 2 <= keepTo_mm;

        // A catalogued plank cut from one face only is sawn as the catalogue's own cut, where a
        // fitting slab admits it.
        if (cutFromLeft != cutFromRight &&
            SlabSawing.TakesACut(plank) &&
            GeometryOriginStandings.CitationOf(plank)?.Cut is null &&
            GeometryOriginStandings.CitedProfile(plank) is { } profile)
        {
            // A right cut is described by the width kept from the left face, and a left cut by the
            // width kept up to the right face. For example, with faces at 0 and 1200, a right cut
            // keeping up to 900 leaves 900.
            var slabCut = new SlabCut
            {
                Edge = cutFromRight ? SawnEdge.Right : SawnEdge.Left,
                WidthLeft_mm = cutFromRight ? keepTo_mm - minX_mm : maxX_mm - keepFrom_mm,
            };
            var fittingSlab = FittingSlab.Of(profile, slabCut).SlabOrNull;
            if (fittingSlab is not null)
            {
                // Where the saw gives nothing, the slab is clipped from the outline below. Where
                // it gives a state, that state is used as it stands.
                var saw = SlabSawing.Saw(state, slabCut);
                if (saw is not null)
                {
                    return CutSection.Whole(saw.State, fittingSlab.ShiftX_mm, sawn);
                }
            }
        }

        // The fallback whenever the catalogue cut does not apply.
        var clipped = Clipped(plank, minX_mm, maxX_mm, keepFrom_mm, keepTo_mm);
        var strands = discrete.Strands.Where(strand => KeptByTheCuts(strand.X, footprint_mm))
            .ToImmutableList();
        var bars = state.Reinforcement.Bars
            .Where(bar => KeptByTheCuts(bar.X, bar.Diameter))
            .ToImmutableList();

        return CutSection.Whole(
            Restranded(state, discrete, strands, bars, clipped.ShiftX_mm, clipped.ShiftY_mm)
                .WithGeometry(clipped.Geometry),
            clipped.ShiftX_mm,
            sawn);
    }

    /// <summary>
    /// The member's state carrying the given strands and bars, each moved by the piece's shift.
    /// </summary>
    static ApplicationState Restranded(
        ApplicationState state, DiscreteStrands discrete, IEnumerable<StrandState> strands,
        IEnumerable<ReinforcementBarState> bars, double shiftX_mm, double shiftY_mm) =>
        (state with
        {
            Prestressing = state.Prestressing with
            {
                Layout = discrete with
                {
                    Strands =
                    [
                        .. strands.Select(strand => strand with
                        {
                            X = strand.X + shiftX_mm, Y = strand.Y + shiftY_mm,
                        }),
                    ],
                },
            },
        })
        with
        {
            // With no bars, the reinforcement is kept as it stands.
            Reinforcement = state.Reinforcement.Bars.IsEmpty
                ? state.Reinforcement
                : state.Reinforcement with
                {
                    Bars = [.. bars.Select(bar => bar with
                        { X = bar.X + shiftX_mm, Y = bar.Y + shiftY_mm })],
                },
        };

    /// <summary>
    /// The piece as the catalogue's own cut of the plank's cited profile, where the piece keeps one
    /// of the plank's faces and a fitting slab admits it, or <see langword="null"/> to clip it from
    /// the outline instead. A published strand pattern of that profile is carried over with the cut.
    /// </summary>
    static ClippedPiece? PublishedCut(
        ApplicationState state, HollowCoreGeometryState plank,
        double minX_mm, double maxX_mm, double from_mm, double to_mm)
    {
        // A piece that keeps neither face, or a plank whose citation already names a cut, is
        // clipped instead.
        if (!SlabSawing.TakesACut(plank) ||
            GeometryOriginStandings.CitationOf(plank)?.Cut is not null ||
            GeometryOriginStandings.CitedProfile(plank) is not { } profile ||
            (from_mm > minX_mm && to_mm < maxX_mm))
        {
            return null;
        }

        // A piece starting inside the left face has had its left side taken off. Its width runs
        // from there to the right face.
        var slabCut = new SlabCut
        {
            Edge = from_mm > minX_mm ? SawnEdge.Left : SawnEdge.Right,
            WidthLeft_mm = from_mm > minX_mm ? maxX_mm - from_mm : to_mm - minX_mm,
        };
        var fittingSlab = FittingSlab.Of(profile, slabCut).SlabOrNull;
        if (fittingSlab is null) return null;

        var prestressing = state.Prestressing.StrandPattern is StrandPatternOrigin.Published pattern &&
                              pattern.ProfileId == profile.Id
            ? pattern with { Cut = slabCut }
            : null;
        return new ClippedPiece(
            HollowCoreProfileResolver.Resolve(profile, fittingSlab),
            fittingSlab.ShiftX_mm, fittingSlab.ShiftY_mm, prestressing);
    }

    /// <summary>
    /// A piece of a plank cut at the two across lines: a gross plank, with the cores the lines miss.
    /// </summary>
    static ClippedPiece Clipped(
        HollowCoreGeometryState plank, double minX_mm, double maxX_mm, double from_mm, double to_mm)
    {
        var rings = Rings(plank, minX_mm, maxX_mm, from_mm, to_mm);
        return new ClippedPiece(
            Explicit(plank, rings), rings.ShiftX_mm, rings.ShiftY_mm, Prestressing: null);
    }

    /// <summary>The plank redrawn with a piece's outline and cores given explicitly.</summary>
    static HollowCoreGeometryState Explicit(HollowCoreGeometryState plank, ClippedRings rings) =>
        plank with
        {
            Outline = new SectionOutline.Explicit { Boundary_mm = rings.Outline_mm },
            Voids = [.. rings.Cores_mm.Select(core => new VoidShape.Explicit { Boundary_mm = core })],
            Origin = null,
        };

    /// <summary>
    /// A piece of a plank, clipped at the two across lines, with the shift the clipping moved it by.
    /// </summary>
    static ClippedRings Rings(
        HollowCoreGeometryState plank, double minX_mm, double maxX_mm, double from_mm, double to_mm)
    {
        // The right side is cut first, then the left side of that result, with its width measured
        // on the already cut piece. For example, with faces at 0 and 1200, a piece from 200 to 900
        // is cut to 900 and then to 700. The two shifts add up.
        var outline = Flat(plank.Resolve().Polygon.Shell);
        var cores = Cores_mm(plank);
        var shiftX_mm = 0.0;
        var shiftY_mm = 0.0;
        if (to_mm < maxX_mm)
        {
            var fitting = Fitted(FittingSlab.Of(
                outline, cores, new SlabCut { Edge = SawnEdge.Right, WidthLeft_mm = to_mm - minX_mm }));
            outline = fitting.Outline_mm;
            cores = fitting.Cores_mm;
            shiftX_mm = fitting.ShiftX_mm;
            shiftY_mm = fitting.ShiftY_mm;
        }

        if (from_mm > minX_mm)
        {
            var fitting = Fitted(FittingSlab.Of(
                outline, cores, new SlabCut { Edge = SawnEdge.Left, WidthLeft_mm = to_mm - from_mm }));
            outline = fitting.Outline_mm;
            cores = fitting.Cores_mm;
            shiftX_mm += fitting.ShiftX_mm;
            shiftY_mm += fitting.ShiftY_mm;
        }

        return new ClippedRings(outline, cores, shiftX_mm, shiftY_mm);
    }

    /// <summary>EN 1168 §3.1 only ever admits a piece between two cuts as itself a slab, so taking it is an invariant.</summary>
    static FittingSlab Fitted(FittingSlabClip clip) =>
        clip.SlabOrNull
        ?? throw new System.InvalidOperationException(
            $"A piece EN 1168 §3.1 admits did not clip as one slab ({clip.GetType().Name}).");

    /// <summary>
    /// EN 1168's reason to refuse the piece between two saw lines, or <see langword="null"/> where
    /// it stands.
    /// </summary>
    static string? Refusal(ImmutableArray<ImmutableArray<double>> cores_mm, double from_mm, double to_mm)
    {
        return FittingSlab.RefusalBetween(cores_mm, from_mm, to_mm) switch
        {
            null => null,
            FittingSlabClip.NarrowerThanAFittingSlab { } narrower =>
                SawnWidthCopy.NarrowerThanAFittingSlab(narrower.WidthLeft_mm),
            FittingSlabClip.FewerThanTwoWebs { } webs =>
                SawnWidthCopy.FewerThanTwoWebs(to_mm - from_mm, webs.Webs),
            FittingSlabClip.NoCores => SawnWidthCopy.NoCores(CutPlan.ThePlank),
            // These are not refusals, so the rule never returns them.
            FittingSlabClip.NotNarrowerThanTheSlab or FittingSlabClip.Fitted =>
                throw new System.InvalidOperationException(
                    "A piece between two saw lines is only ever refused for its width, its webs or its cores."),
        };
    }

    /// <summary>The 1-based number a block is revealed by, and titled with.</summary>
    static int NumberOf(ImmutableArray<CutBlock> blocks, CutBlock block) => blocks.IndexOf(block) + 1;

    /// <summary>The numbers of <paramref name="named"/> within <paramref name="blocks"/>, ascending.</summary>
    static ImmutableArray<int> NumbersOf(ImmutableArray<CutBlock> blocks, IEnumerable<CutBlock> named) =>
        named.Select(block => NumberOf(blocks, block)).Order().ToArray().ToImmutableArray();

    /// <summary>The holes of a plank, each flattened to millimetre coordinates.</summary>
    static ImmutableArray<ImmutableArray<double>> Cores_mm(HollowCoreGeometryState plank) =>
        [.. plank.Resolve().Polygon.Holes.Select(Flat)];

    /// <summary>A ring's coordinates in millimetres, flattened to X and Y, running counter-clockwise.</summary>
    static ImmutableArray<double> Flat(LinearRing ring)
    {
        // Every ring is made counter-clockwise, then flattened to X, Y pairs in millimetres. For
        // example, (0.1, 0.2) m becomes 100, 200.
        var coordinates = ring.IsCCW ? ring.Coordinates.AsEnumerable() : ring.Coordinates.AsEnumerable().Reverse();
        return [.. coordinates.SelectMany(c => new[] { c.X * 1000, c.Y * 1000 })];
    }

    /// <summary>
    /// A clipped piece's outline and cores, in millimetres, with the shift the clipping moved it by.
    /// </summary>
    private sealed record ClippedRings(
        ImmutableArray<double> Outline_mm,
        ImmutableArray<ImmutableArray<double>> Cores_mm,
        double ShiftX_mm,
        double ShiftY_mm)
    {
        /// <summary>The rings with their shift taken off.</summary>
        public ClippedRings Unshifted()
        {
            // Even indexes are X and odd indexes are Y.
            ImmutableArray<double> Moved(ImmutableArray<double> ring_mm) =>
                [.. ring_mm.Select((value, index) => index % 2 == 0
                    ? value - ShiftX_mm
                    : value - ShiftY_mm)];
            return new ClippedRings(Moved(Outline_mm), [.. Cores_mm.Select(Moved)], 0, 0);
        }
    }

    /// <summary>One clipped slab, with its shift and the prestressing its own cut names.</summary>
    private sealed record ClippedPiece(
        HollowCoreGeometryState Geometry,
        double ShiftX_mm,
        double ShiftY_mm,
        StrandPatternOrigin.Published? Prestressing);

    /// <summary>The pieces a covering's cuts are sawn into, or the reasons they cannot be.</summary>
    private abstract record CutPieces
    {
        /// <summary>
        /// The private constructor limits the cases to Cut and Refused, which the switch in Of
        /// handles.
        /// </summary>
        private CutPieces()
        {
        }

        /// <summary>One section holding whole pieces of the slab.</summary>
        public sealed record Cut(CutSection Section) : CutPieces;

        /// <summary>The reasons the covering's cuts are refused.</summary>
        public sealed record Refused(ImmutableArray<CutRefusal> Refusals) : CutPieces;
    }
}
