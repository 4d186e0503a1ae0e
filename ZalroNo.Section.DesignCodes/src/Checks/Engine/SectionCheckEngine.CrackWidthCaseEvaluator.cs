/*
 * Sizes crack widths one design case at a time for a concrete section check. A
 * CrackWidthCaseEvaluator is built once from the check input, section, allowable width, cracking
 * stress and cracked-state mode, and then Evaluate is called for each case. Evaluate branches on
 * whether cracking is read on the section itself or staged on a slab. Each branch runs a
 * cracked-section solve, builds a neutral-axis frame from it, and passes the result to strip or
 * neutral-axis sizing. Cases that cannot be sized come back as not sized, and the instance keeps
 * their names and the first bare-face crack across calls.
 */
using ZalroNo.DesignCodes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Run section checks.
/// </summary>
public static partial class SectionCheckEngine
{
    private abstract partial record ColumnFireRead
    {
        public sealed partial record Read : ColumnFireRead;

        public sealed record NotVerified(string Reason) : ColumnFireRead;
    }

    private sealed record SlsCrackingSweep(Pressure CrackingStress, bool IsCracked, List<(IDesignCase Case, SlsCaseOutcome.Withheld Recorded)> Withheld);

    private sealed partial class CrackWidthCaseEvaluator
    {
        private readonly ProjectFacts _project;
        private readonly TendonTensioning? _tensioning;
        private readonly ConcreteSection _section;
        private readonly Eurocode2DesignCode _designCode;
        private readonly CrackSpacingCoefficients _crackSpacing;
        private readonly CrackWidthNaFrame.StrandCrackControl _strandCrackControl;
        private readonly ImmutableDictionary<Guid, StressAnalysisResult> _stressCache;
        private readonly RichResultsBuilder _rich;
        private readonly AllowableCrackWidth _allowableCrackWidth;
        private readonly Pressure _crackingStress;
        private readonly IReadOnlyList<IDesignCase> _slsAllCases;
        private readonly Pressure _fck;
        private readonly Pressure _fctm;
        private readonly Pressure _Ecm;
        private readonly CrackedStateOrigin _crackedState;
        private readonly PrestressInstant? _prestressInstant;
        private readonly CharacteristicPrestressReading? _atCharacteristic;
        private readonly Pressure _Es;
        private readonly double _sectionHeight;
        private readonly Length _effectiveDepth;
        /// <summary>
        /// Unlike the readonly fields, this one and the next four are mutable instance state, so
        /// they carry across Evaluate calls rather than being reset for each case.
        /// </summary>
        private RowUtilization _governingUtilization = new RowUtilization.Measured(0);
        private IDesignCase? _governingLoadCase;
        private CrackWidthDesignResult? _governingRichCrack;
        private CrackWidthCaseOutcome.ComputedWithoutLimit? _widestUnlimited;
        /// <summary>
        /// Holds only the first case reported by CrackedEarlierOnABareFace, because later reports
        /// leave it unchanged.
        /// </summary>
        private (IDesignCase LoadCase, string FaceName, CrackTensionFace Face)? _crackedEarlierOnABareFace;
        private readonly EarlierCrack _earlierCrack;
        private readonly BendingSense? _carriedCompositeCrack;
        /// <summary>
        /// Null when cracking is read on the section itself; otherwise it holds the faces the
        /// staged composite already reports as cracked.
        /// </summary>
        private IReadOnlySet<BendingSense>? _crackedFaces;
        private readonly CrackedStates _states;
        private readonly Eurocode2.ShearStrength.SectionAxisLetters _axes;

        /// <summary>
        /// Read only through ReadOn, so the quasi-permanent section is built only once a
        /// quasi-permanent case reaches the on-the-section path.
        /// </summary>
        private readonly Lazy<QuasiPermanentSection> _quasiPermanent;

        private readonly List<string> _skippedCaseNotes = [];

        private readonly List<string> _compressionOnlyCaseNames = [];

        /// <summary>
        /// Gets a case name whenever the cracked-section solve throws AnalysisError; that case is
        /// then returned as not sized and the error is not propagated.
        /// </summary>
        private readonly List<string> _couldNotCompleteCaseNames = [];

        private readonly List<string> _unbuiltCaseNames = [];

        private readonly List<string> _tendonsAloneInBandCaseNames = [];

        private readonly List<string> _crackedBareFaceCaseNames = [];

        public CrackWidthCaseEvaluator(SectionCheckInput basis, ConcreteSection section,
            AllowableCrackWidth allowableCrackWidth,
            Pressure crackingStress, IReadOnlyList<IDesignCase> slsAllCases, RichResultsBuilder rich,
            CrackedStates states)
        {
            _states = states;
            _earlierCrack = basis.EarlierCrack;
            _carriedCompositeCrack = basis.CarriedCompositeCrack;
            _axes = basis.AxisLetters;
            _quasiPermanent = basis.QuasiPermanent;
            _crackedFaces = states switch
            {
                CrackedStates.OfTheSection => null,
                CrackedStates.Staged staged => staged.CrackedFaces
            };
            _project = basis.Project;
            _tensioning = basis.Prestress?.Tendons.Tensioning;
            _section = section;
            _designCode = basis.DesignCode;
            _crackSpacing = CrackSpacing(basis, RhoPEffRule.AsComputed);
            _strandCrackControl = StrandCrackControlOf(basis.Prestress);
            _stressCache = basis.Stress;
            _rich = rich;
            _allowableCrackWidth = allowableCrackWidth;
            _crackingStress = crackingStress;
            _slsAllCases = slsAllCases;
            _fck = Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);
            // Requires the concrete grade to carry fctm, because the null-forgiving Value throws
            // if it is absent.
            _fctm = Pressure.FromMegapascals(basis.ConcreteGrade.Fctm_MPa!.Value);
            _Ecm = basis.Ecm;
            _prestressInstant = basis.PrestressInstant;
            _atCharacteristic = basis.AtCharacteristic;
            _crackedState = states switch
            {
                CrackedStates.OfTheSection => new CrackedStateOrigin.OfTheSection(),
                CrackedStates.Staged => new CrackedStateOrigin.StagedOnTheSlab()
            };
            _Es = _project.ReinforcementEs;
            _sectionHeight = _project.SectionHeight_mm;
            _effectiveDepth = EffectiveDepthCalculator.Calculate(section);
        }

        private static CrackWidthNaFrame.StrandCrackControl StrandCrackControlOf(SectionPrestress? prestress)
        {
            // The within-transmission control applies only to a pre-tensioned prestress with a
            // Within bond; the lambda captures the prestress so each strand's stress is worked out
            // when it is asked for.
            if (prestress?.Bond is SectionBond.Within within && prestress.Tendons is { Tensioning: TendonTensioning.PreTensioned })
                return new CrackWidthNaFrame.StrandCrackControl.WithinTransmission(strand => TransferredStressAt(prestress.StrandLayers, within.Lower, prestress.Tendons.Placements, strand));
            return new CrackWidthNaFrame.StrandCrackControl.Developed();
        }

        /// <summary>
        /// A pre-tensioned strand's rebar-equivalent transferred stress, from its own layer: that layer's share of the transfer force at the lower bond point, over the layer's strand area — flat across a layer, so every strand of the layer carries the one value.
        /// </summary>
        private static Pressure TransferredStressAt(ImmutableArray<StrandLayer> layers, BondedAt lower,
            ImmutableArray<PlacedTendon> placements, StrandGeometry strand)
        {
            // Picks the tendon placement nearest the strand centroid by squared distance; the
            // square root is skipped because it does not change the ordering, and on a tie MinBy
            // keeps the earlier placement.
            var tendon = placements.MinBy(p => Math.Pow(p.X_mm - strand.Centroid.X.Millimeters, 2) + Math.Pow(p.Y_mm - strand.Centroid.Y.Millimeters, 2))!.TendonId;
            // Single throws unless exactly one layer lists the tendon; the layer's position is
            // also used to index lower.Shares, so the shares must be in the same order as the
            // layers.
            var (layer, shareIndex) = layers.Select((candidate, i) => (candidate, i)).Single(pair => pair.candidate.TendonIds.Contains(tendon));
            // Total area in mm² of every placement belonging to that layer, so the layer's stress
            // is spread evenly over all its strands.
            var stranded = placements.Where(p => layer.TendonIds.Contains(p.TendonId)).Sum(p => p.Area_mm2);
            // Newtons over mm² gives MPa; for example, a share of 0.5 on a 200,000 N transfer
            // force over 400 mm² gives 0.5 × 200000 / 400 = 250 MPa.
            return Pressure.FromMegapascals(lower.Shares[shareIndex].Evaluate() * layer.TransferForce.Newtons / stranded);
        }

        public CrackWidthCaseOutcome Evaluate(IDesignCase loadCase) => _states switch
        {
            CrackedStates.OfTheSection => EvaluateOnTheSection(loadCase),
            CrackedStates.Staged staged => EvaluateStaged(loadCase, staged)
        };

        private CrackWidthCaseOutcome EvaluateStaged(IDesignCase loadCase, CrackedStates.Staged staged)
        {
            // Expects the staged composite to hold a split for every case id that is evaluated
            // here.
            var split = staged.Composite.Splits[loadCase.Id];
            StagedCrackedState state;
            try
            {
                // The cracked state combines the slab-alone and composite elastic parts of this
                // case with the release state of the staged composite.
                state = staged.Composite.Topped.CrackedUnder(split.SlabAloneElastic, split.CompositeElastic, staged.Composite.Release);
            }
            catch (AnalysisError)
            {
                _couldNotCompleteCaseNames.Add(loadCase.Name);
                return NotSized(loadCase, "Cracked section analysis did not complete");
            }
            var na = CrackWidthNaFrame.Evaluate(_section, state, _crackSpacing, _strandCrackControl);
            // A top tension face means hogging bending, and a bottom one means sagging.
            var steelFaceIsATension = na.TopIsTensionFace ? BendingSense.Hogging : BendingSense.Sagging;
            // Fires when an earlier stage cracked, the tension face opens, a carried composite
            // crack bends the other way from the current tension face, and the staged faces do not
            // yet include the current one. It reports the carried face, where hogging maps to Top,
            // and it runs before the check below so that face wins.
            if (_earlierCrack is EarlierCrack.In crackedShoringHere && na.TensionFaceOpens && _carriedCompositeCrack is { } carried && carried != steelFaceIsATension && !staged.CrackedFaces.Contains(steelFaceIsATension))
                return CrackedEarlierOnABareFace(loadCase, crackedShoringHere.Stage, carried == BendingSense.Hogging ? CrackTensionFace.Top : CrackTensionFace.Bottom);
            // With no tension steel on the opening face, the crack is reported as running on a
            // bare face.
            if (_earlierCrack is EarlierCrack.In shored && na.TensionFaceOpens && na.TensionSteel is not CrackWidthNaFrame.TensionSteelPlace.OnTheFace)
                return CrackedEarlierOnABareFace(loadCase, shored.Stage, na.TopIsTensionFace ? CrackTensionFace.Top : CrackTensionFace.Bottom);
            // The staged path has no walk and always uses stiffness at loading, even for
            // quasi-permanent cases.
            return EvaluateOnNaFrame(loadCase, na,
                state.Bars,
                na.TopIsTensionFace ? BendingSense.Hogging : BendingSense.Sagging,
                na.TensionFaceOpens,
                walk: null,
                stiffness: new ConcreteStiffness.AtLoading());
        }

        private CrackWidthCaseOutcome EvaluateOnTheSection(IDesignCase loadCase)
        {
            var actions = DesignActions.For(loadCase.Forces, _project.MemberType);
            var N = actions.N;
            var Mx = actions.Mx;
            var My = actions.My;
            // For a quasi-permanent case with a long-term section built, both the section and the
            // stiffness are swapped for the long-term ones.
            var (section, stiffness) = ReadOn(loadCase);
            // Worked out from N and Mx before the cracked solve, so it reflects the uncracked
            // state and ignores My.
            var uncrackedTensionFace = section.UncrackedTensionFace(N, Mx);
            SelfConsistentCrackedResult result;
            try
            {
                // The runtime type test picks the prestressed solve; a single call would bind to
                // the ConcreteSection overload at compile time.
                result = section is PrestressedSection prestressed
                    ? SelfConsistentCrackedSolver.Solve(prestressed, N, Mx, My)
                    : SelfConsistentCrackedSolver.Solve(section, N, Mx, My);
            }
            catch (AnalysisError)
            {
                _couldNotCompleteCaseNames.Add(loadCase.Name);
                return NotSized(loadCase, "Cracked section analysis did not complete");
            }
            // A non-prestressed slab goes straight to strip sizing with no bar-controlled steel,
            // and no neutral-axis frame is built for it.
            if (_project.IsSlab && section is not PrestressedSection)
                return EvaluateSlabStrip(loadCase, section, stiffness, result, actions, uncrackedTensionFace, barControlled: null);
            // The frame uses the solver's converged forces rather than the design actions.
            var geomResult = CrackWidthNaFrame.Evaluate(section, result, result.SolvedN, result.SolvedMx, result.SolvedMy, _crackSpacing, _strandCrackControl);
            // True when the tension face opens but no rebar or bonded strand counts as
            // tension-face steel at the solved angle.
            var crackBendsTheStrandFace = geomResult.TensionFaceOpens && !HoldsSteelNearTheFace(section, result.Theta, geomResult.TopIsTensionFace);
            // Unlike the staged path, this path checks no carried composite crack; it tests only
            // whether tension steel sits on the opening face.
            if (_earlierCrack is EarlierCrack.In shored && geomResult.TensionFaceOpens && geomResult.TensionSteel is not CrackWidthNaFrame.TensionSteelPlace.OnTheFace)
                return CrackedEarlierOnABareFace(loadCase, shored.Stage, geomResult.TopIsTensionFace ? CrackTensionFace.Top : CrackTensionFace.Bottom);
            // A remaining slab, here prestressed, goes to strip sizing only when it has slab
            // layers and bar-controlled steel with bars set.
            if (_project.IsSlab && _project.SlabLayers.Count > 0 && geomResult.Steel is CrackWidthNaFrame.ControllingSteel.BarControlled barControlled && barControlled.Bars is not null)
                return EvaluateSlabStrip(loadCase, section, stiffness, result, actions, uncrackedTensionFace, barControlled);
            // Every other case is sized on the neutral-axis frame, using the lumped rebar stresses
            // and the walk built from the section, stiffness and actions.
            return EvaluateOnNaFrame(loadCase, geomResult, result.Field.LumpedReinforcementStresses, uncrackedTensionFace, crackBendsTheStrandFace, WalkOf(section, stiffness, result, actions, loadCase), stiffness);
        }

        /// <summary>
        /// Whether any steel of the section — lumped rebar or bonded strand — sits as tension-face steel on the face that the neutral-axis angle the bending solve locked onto makes the tension face.
        /// </summary>
        private static bool HoldsSteelNearTheFace(ConcreteSection section, Angle theta, bool topIsTensionFace)
        {
            // For the neutral-axis angle, returns the extreme fibre and the section's span across
            // it.
            var (extreme, span) = ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
            // A top tension face sits at the extreme fibre and a bottom one a full span below it;
            // for example, extreme.Y 300 with span 500 puts the bottom face at -200.
            var face = new TensionFace(topIsTensionFace ? extreme.Y : extreme.Y - span, topIsTensionFace);
            return section.LumpedReinforcementGeometries.Select(bar => bar.Centroid)
                .Concat(section.BondedStrandGeometries.Select(strand => strand.Centroid))
                .Any(centroid => CrackWidthNaFrame.IsTensionFaceSteel(centroid, theta, face, span));
        }

        /// <summary>
        /// Records the first case whose crack opens on a face an earlier stage already cracked, and reports the case as not sized.
        /// </summary>
        private CrackWidthCaseOutcome.NotSized CrackedEarlierOnABareFace(IDesignCase loadCase, string stage, CrackTensionFace face)
        {
            // ??= keeps the first case, stage and face recorded, while every such case still comes
            // back as not sized.
            _crackedEarlierOnABareFace ??= (loadCase, stage, face);
            return NotSized(loadCase, CrackWidthCopy.CrackedEarlierOnABareFaceFact(face, stage));
        }

        /// <summary>
        /// The concrete the checks below work on, and the stiffness they use for it — the long-term section for a quasi-permanent case where one is built, otherwise the section itself at loading.
        /// </summary>
        private (ConcreteSection Section, ConcreteStiffness Stiffness) ReadOn(IDesignCase loadCase) =>
            loadCase.LimitState == LimitState.SLS_QuasiPermanent && _quasiPermanent.Value is QuasiPermanentSection.LongTerm longTerm
                ? (longTerm.Section, longTerm.Stiffness)
                : (_section, new ConcreteStiffness.AtLoading());
    }
}
