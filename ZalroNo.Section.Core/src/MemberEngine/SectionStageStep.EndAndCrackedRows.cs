/*
 * Builds the member-check rows for one cut of the member: the splitting, bursting and anchorage
 * rows at release, the top and bottom cracked-state rows, the quasi-permanent stress reads, and
 * the anchorage and bearing rows at supports. Each builder takes a CutVariant and the run's
 * SectionCheckInput, gets its figures from SectionCheckEngine or the beam-end helpers, and returns
 * DesignCheckResult records. Wording is added to those records with `with` copies, so the row
 * passed in is never changed. The step's fields supply the concrete and topping per stage, the
 * final bearings, the member length and the strand grade.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Member;
using static ZalroNo.Section.DesignCodes.Checks.RowStanding;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// Only ULS shear rows that have a Pass or Fail status get the point-load note, placed before
    /// any existing detail note. Trim removes the stray space when the detail note is null. The
    /// caveat carries over as it was.
    /// </summary>
    private static DesignCheckResult ReadHereForAPointLoad(DesignCheckResult row, double pointLoad_m)
        => row is { CheckType: DesignCheckType.UlsShear, Status: DesignCheckStatus.Pass or DesignCheckStatus.Fail }
            ? row with { Disclosure = DesignCheckDisclosure.For(row.Disclosure?.Caveat,
                (MemberRowsCopy.ShearReadHereForAPointLoad(pointLoad_m) + " " + row.Disclosure?.DetailNote).Trim()) }
            : row;

    /// <summary>
    /// Null rows and rows that are not passing hollow-core web-shear rows under the simplified EN
    /// 1168 method come back unchanged. Otherwise the basic-method sentence is added after any
    /// existing caveat, with a space between, or becomes the caveat when there is none. The detail
    /// note is kept.
    /// </summary>
    private static DesignCheckResult WithWebShearMethodsNamed(DesignCheckResult row, HollowCoreWebShearMethod method)
        => row is null || row.CheckType != DesignCheckType.HollowCoreWebShear || row.Status != DesignCheckStatus.Pass
            || method != HollowCoreWebShearMethod.En1168Simplified
            ? row
            : row with { Disclosure = DesignCheckDisclosure.For(row.Disclosure?.Caveat is { } cav
                ? cav + " Basic method only. The advanced method can give a higher resistance and is not checked. Filled cores at a final bearing add their resistance (EN 1168 Annex F.3)."
                : "Basic method only. The advanced method can give a higher resistance and is not checked. Filled cores at a final bearing add their resistance (EN 1168 Annex F.3).",
                row.Disclosure?.DetailNote) };

    /// <summary>
    /// Returns the splitting, bursting and anchorage rows for the left or right end at release.
    /// Spalling runs first because it yields both the anchorage row and the buried value that
    /// bursting needs.
    /// </summary>
    private DesignCheckResult[] EndRowsAtRelease(
        CutVariant variant, SectionCheckInput run, RichResultsBuilder rich, bool left)
    {
        var links = BeamEndLinks.FromEnd(variant.Member, variant.TemplateAt, left);
        var (anchorage, buried) = BeamSpalling.AtEnd(variant.Section, run, rich, variant.Template, links, variant.Member.FirstLink_mm);
        var rows = new[]
        {
            BeamSplitting.AtEnd(variant.Section, run, rich),
            BeamBursting.AtEnd(variant.Section, run, rich, variant.Template, links, buried, variant.ReleaseDesignTensileStrength),
            anchorage,
        };
        // Strands in the slab section but not in this variant's section, for example 12 against 10
        // gives 2. Every row's breakdown note is replaced by the same strand split.
        var topping = _slab.Section.Strands.StrandCount - variant.Section.Strands.StrandCount;
        return rows.Select(row => row with { BreakdownNote = BeamBurstingCopy.StrandsAtRelease(variant.Section.Strands.StrandCount, topping) }).ToArray();
    }

    /// <summary>
    /// Null for any outline other than a beam, or when there are no strands; otherwise an oracle
    /// bound to this step.
    /// </summary>
    internal BeamEndReleaseOracle? OpenBeamEndReleaseOracle()
        => _slab.Section.Outline is not MemberOutline.Beam || _slab.Section.Strands.IsEmpty ? null : new BeamEndReleaseOracle(this);

    /// <summary>
    /// Returns two rows, top first and bottom second, built from the stresses carried for stage
    /// ordinal k.
    /// </summary>
    private DesignCheckResult[] CrackedState(
        CutVariant variant,
        SectionInput<SectionStageState> input,
        int k,
        StageState carried,
        SectionCheckInput run,
        CancellationToken ct)
    {
        var stage = input.Stage;
        var increments = carried.Uncracked.Increments;
        var scope = new StageStressScope
        {
            k = k, increments = increments, carried = carried, stage = stage, input = input, variant = variant,
        };
        // The after-sudden filter is set on the scope before any stress is read from it below.
        scope.afterSudden = increments.Where(scope.IsKeptAfterSudden);

        // Each fibre's stress is the larger of the stress just after this stage's sudden
        // increments and the stress with every increment in.
        double StressAtTheLimitFibre(Func<ConcreteStressIncrement, double> stressOf)
            => scope.PeakStress(stressOf);

        var strength = _concreteIn[stage].TensileStrength;
        var topStress = StressAtTheLimitFibre(scope.TopStress);
        var bottomStress = StressAtTheLimitFibre(scope.BottomStress);
        var faceStress = topStress;
        var faceStrength = strength;
        string? faceNote = null;
        // With a topping, the face with the higher stress-to-strength ratio governs. For example,
        // 1.5 over 2.0 (0.75) at the topping beats 2.0 over 3.0 (0.67) at the precast top, so the
        // topping face is reported. On a tie the precast face is kept because the test is strict.
        // Either way faceNote is set.
        if (_toppingIn[stage] is { } topping)
        {
            var stressAtTheTopOfTheTopping = StressAtTheLimitFibre(scope.CompositeTopStress);
            if (stressAtTheTopOfTheTopping / topping.TensileStrength.Value > topStress / strength.Value)
            {
                faceStress = stressAtTheTopOfTheTopping;
                faceStrength = topping.TensileStrength;
                faceNote = "The stress and strength shown are for the top face of the topping.";
            }
            else
            {
                faceStress = topStress;
                faceStrength = strength;
                faceNote = "The stress and strength shown are for the top face of the precast slab.";
            }
        }

        // Both rows share this builder; the prestress-dropped top check below gets its own.
        var builder = RichResultsBuilder.ForMemberChecks();
        // The either-prestress top row is used only when there is no topping and the stage is at
        // or before Erection.
        var dropPrestress = faceNote is null && stage <= Stage.Erection;
        var top = dropPrestress
            ? SectionCheckEngine.MemberTopFibreTension(run, RichResultsBuilder.ForMemberChecks(), strength.Expr, ct)
            : null;

        return new[]
        {
            top is null
                ? SectionCheckEngine.MemberCrackedState(run, builder, "top", faceStress, faceStrength.Expr, scope.CrackNote(true), faceNote)
                : SectionCheckEngine.MemberTopCrackedStateUnderEitherPrestress(run, builder, faceStress, top, strength.Expr, scope.CrackNote(true), null),
            SectionCheckEngine.MemberCrackedState(run, builder, "bottom", bottomStress, strength.Expr, scope.CrackNote(false), null)
        };
    }

    /// <summary>
    /// Works on quasi-permanent SLS stress rows only. Any other row, including null, is returned as
    /// it was.
    /// </summary>
    private static DesignCheckResult QuasiPermanentRead(
        DesignCheckResult row, SectionCheckInput run, Stage stage, StageState carried)
    {
        var k = Stages.ChainOrdinal(stage);
        if (row is null || row.CheckType != DesignCheckType.SlsConcreteStressQuasiPermanent
            || row.Popup is not SlsConcreteStressResult)
            return row;
        // The beyond-linear-creep read belongs to the governing sudden increment. With no
        // sudden increment there is no with-creep band to exceed, so the within-linear-creep
        // pass stands.
        var (governingSudden, governingSuddenKind) = carried.Uncracked.Increments
            .Where(i => i.AppliedInStage <= k)
            .Select(i => (Increment: i, Kind: i.Kind as IncrementKind.Sudden))
            .Where(c => c.Kind is not null)
            .OrderByDescending(c => c.Kind!.StressStrengthRatio.Value)
            .FirstOrDefault();
        // Information rows with an overlay creep factor and a governing sudden increment that has
        // a StepExpr creep factor are read beyond linear creep. Passing judged rows are marked
        // within linear creep. Anything else passes through.
        var read = row?.Standing is RowStanding.Information
            && row.NonLinearCreepFactor is { } overlayCreep
            && governingSudden?.NonLinearCreepFactor.Expr is StepExpr profileCreep and not null
            && governingSuddenKind is not null
            ? SectionCheckEngine.QuasiPermanentBeyondLinearCreep(
                row, profileCreep, governingSuddenKind.StressStrengthRatio.Value,
                Stages.Name(Stages.StageAtOrdinal(governingSudden.AppliedInStage, stage)))
            : row is { Status: DesignCheckStatus.Pass, Standing: Judged,
                Popup: SlsConcreteStressResult sls }
                ? SectionCheckEngine.WithinLinearCreep(row, sls)
                : row;
        // The history comes from the row's bond read point when that is a SectionCheckInput,
        // otherwise from this run. If the governing load case is cracked and has a neutral axis
        // depth, the read is redone on the cracked section.
        if (SectionCheckEngine.SlsHistoryOf((row.Bond?.ReadAt) as SectionCheckInput ?? run).Stress
                .TryGetValue(row.GoverningLoadCaseId, out var stress)
            && stress is { IsCracked: true } && stress.NeutralAxisDepth is { } kx)
            return SectionCheckEngine.ReadOnTheCrackedSection(read, kx);
        return read;
    }

    /// <summary>
    /// A top face with a concrete index above 0 is the topping, not the precast slab.
    /// </summary>
    private static string FaceName(CrackedFace face) => face switch
    {
        CrackedFace.Top { ConcreteIndex: > 0 } => "top face of the topping",
        CrackedFace.Top => "top",
        CrackedFace.Bottom => "bottom",
    };

    /// <summary>
    /// A cut can match more than one position within the SamePlace_m tolerance, so rows come in the
    /// order anchorage, left bearing, right bearing.
    /// </summary>
    private ImmutableArray<DesignCheckResult> AtTheFinalBearings(
        SectionInput<SectionStageState> input, CutVariant variant, ImmutableArray<StrandLayer> layers, BondedLengths lengths,
        SectionCheckInput run, PrestressedSection section, SectionBondBuilder bondBuilder,
        ImmutableArray<MemberDesignCase> cases, CancellationToken ct)
    {
        bool At(double x_m) => Math.Abs(input.X_m - x_m) <= SamePlace_m;
        var supports = input.Record.Supports;
        var rows = ImmutableArray.CreateBuilder<DesignCheckResult>();

        // End anchorage is checked here only where beam end bars are not used and the cut is at a
        // support inner face.
        if (!UsesBeamEndBars(variant, run) && (At(supports.LeftInnerFace_m) || At(supports.RightInnerFace_m)))
            rows.Add(EndAnchorage(input.X_m, variant, layers, lengths, run, section, bondBuilder, ct));

        if (At(supports.Left.X_m))
            rows.Add(Bearing(input, variant, run, supports.Left, _finalBearings.Left, "left", cases, ct));
        if (At(supports.Right.X_m))
            rows.Add(Bearing(input, variant, run, supports.Right, _finalBearings.Right, "right", cases, ct));
        return rows.ToImmutable();
    }

    /// <summary>
    /// The stage version of the inner-face anchorage check. The list is empty when beam end bars
    /// are used or the cut is at neither inner face.
    /// </summary>
    private ImmutableArray<DesignCheckResult> AtTheStageInnerFaces(
        SectionInput<SectionStageState> input, CutVariant variant, ImmutableArray<StrandLayer> layers, BondedLengths lengths,
        SectionCheckInput run, PrestressedSection section, SectionBondBuilder bondBuilder, CancellationToken ct)
    {
        bool At(double x_m) => Math.Abs(input.X_m - x_m) <= SamePlace_m;
        var supports = input.Record.Supports;
        if (UsesBeamEndBars(variant, run) || (!At(supports.LeftInnerFace_m) && !At(supports.RightInnerFace_m)))
            return ImmutableArray<DesignCheckResult>.Empty;
        return [EndAnchorage(input.X_m, variant, layers, lengths, run, section, bondBuilder, ct)];
    }

    private DesignCheckResult EndAnchorage(
        double x_m, CutVariant variant, ImmutableArray<StrandLayer> layers, BondedLengths lengths, SectionCheckInput run,
        PrestressedSection section, SectionBondBuilder bondBuilder, CancellationToken ct)
    {
        // Distance from the nearer member end.
        var fromBeamEnd = Length.FromMeters(x_m <= _length_m / 2 ? x_m : _length_m - x_m);
        // No beam end bars are added here, so only the section's lumped bars count toward the end
        // reach.
        return SectionCheckEngine.MemberEndAnchorage(
            run, RichResultsBuilder.ForMemberChecks(), bondBuilder.CapsAt(lengths),
            BottomStrandAreas(variant, layers, section), EC2PrestressingSteel.DesignLaw(_grade).Parameters.F_pd,
            EndReach(variant, run, BeamEndBars.None, fromBeamEnd), ct);
    }

    private static BeamEndReach EndReach(
        CutVariant variant, SectionCheckInput run, BeamEndBars bars, Length fromBeamEnd)
    {
        var section = run.Section;
        // With no run section there are no lumped bars, and only the given end bars remain.
        var members = section?.LumpedReinforcementGeometries
                          .Select(bar => new BeamBar(bar.Centroid, bar.Diameter)) ?? [];
        return new BeamEndReach(fromBeamEnd,
            BarAnchorageMaterials.DesignTensileStrength(run.ConcreteGrade, run.DesignCode.GetConcreteSafetyFactor(), run.DesignCode.NationalAnnex),
            BarAnchorageMaterials.StraightBonds(variant.Section.State.Geometry, [.. members, .. bars.Bars]));
    }

    /// <summary>
    /// Beam end bars apply to beam outlines only when the project has no topping.
    /// </summary>
    private static bool UsesBeamEndBars(CutVariant variant, SectionCheckInput run)
        => variant.Section.Outline is MemberOutline.Beam && run.Project.Topping is null;

    /// <summary>
    /// Geometries that are not inverted T always pass. Any bonded strand below the elastic centroid
    /// that lies outside half the web width fails at once.
    /// </summary>
    private static bool EndStrandsFollowTheWeb(CutVariant variant, ImmutableArray<StrandLayer> layers,
        PrestressedSection section, ImmutableArray<StepExpr> caps, Pressure f_pd)
    {
        if (variant.Section.State.Geometry is not InvertedTGeometryState ibeam)
            return true;
        var stemCentre = ibeam.LeftLedge + ibeam.WebWidth / 2;
        double sumArea = 0, sumDeviationAreaMean = 0;
        foreach (var strand in section.BondedStrandGeometries
                     .Where(strand => strand.Centroid.Y < section.ElasticCentroid.Y))
        {
            var xMm = strand.Centroid.X.Millimeters - stemCentre;
            if (Math.Abs(xMm) > ibeam.WebWidth / 2)
                return false;
            var tendon = variant.TendonAt(strand);
            var layerIndex = layers.Select((candidate, i) => (Layer: candidate, Index: i))
                .Single(pair => pair.Layer.TendonIds.Contains(tendon)).Index;
            Expr cap = caps[layerIndex];
            // Each strand is weighted by its area times the smaller of its layer cap and f_pd, so
            // the mean below is the force-weighted offset from the web centre.
            var braced = strand.Area.SquareMillimeters * Math.Min(cap.Evaluate(), f_pd.Megapascals);
            sumArea += braced;
            sumDeviationAreaMean += braced * xMm;
        }
        // For example, two equal-weight strands at +2 and −1 give a mean of 0.5, within the limit
        // of 1. Zero total weight passes.
        return sumArea <= 0 || Math.Abs(sumDeviationAreaMean / sumArea) <= 1;
    }

    /// <summary>The area of the bonded strands below the elastic centroid, summed per strand layer.</summary>
    private static ImmutableArray<Area> BottomStrandAreas(CutVariant variant, ImmutableArray<StrandLayer> layers, PrestressedSection section)
    {
        // The result is indexed like layers. A layer with no strands below the centroid keeps a
        // zero area.
        var centroid_m = section.ElasticCentroid.Y.Meters;
        var areas = new Area[layers.Length];
        foreach (var strand in section.BondedStrandGeometries
                     .Where(strand => strand.Centroid.Y.Meters < centroid_m))
        {
            var tendon = variant.TendonAt(strand);
            // Single throws unless the strand's tendon belongs to exactly one layer.
            var rank = layers.Select((candidate, i) => (Layer: candidate, Index: i))
                .Single(pair => pair.Layer.TendonIds.Contains(tendon)).Index;
            areas[rank] += strand.Area;
        }
        return areas.ToImmutableArray();
    }
}
