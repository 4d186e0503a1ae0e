using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
	private sealed partial class CrackWidthCaseEvaluator
	{
		/// <summary>
		/// The order of the returns below decides which story the row tells. A failing governing
		/// case outranks the not-implemented note and the bare-face information. A run with no
		/// governing case and an incomplete case reports could-not-evaluate before the no-limit or
		/// nothing-to-check rows are considered.
		/// </summary>
		public DesignCheckResult Conclude(
			CheckContext<SectionCheckInput, IDesignCase> ctx,
			EvaluatedCombinationResolution<IDesignCase> evaluated,
			LimitState codePrescribedState, string? noLimitCaveat)
		{
			var appliedTo = evaluated.EvaluatedCombination;
			var evaluatedCases = evaluated.EvaluatedCases;
			// Where a companion limit state is set, the wording names both states, for example
			// "characteristic or frequent".
			var viaWord = ctx.CompanionLimitState is { } companion
				? EvaluatedCombinationProjection.Word(evaluated.EvaluatedLimitState).ToLowerInvariant() + " or " + EvaluatedCombinationProjection.Word(companion).ToLowerInvariant()
				: EvaluatedCombinationProjection.Word(evaluated.EvaluatedLimitState).ToLowerInvariant();

			var notes = SectionCheckEngine.CombineNotes(
				EvaluatedCombinationProjection.Disclosure(appliedTo, evaluated.EvaluatedLimitState, codePrescribedState, ctx.Identity.Ec2Paragraph),
				_skippedCaseNotes.Count != 0 ? CaseNames.EachSentenceOnce(_skippedCaseNotes) : null);

			var onABareFace = _crackedEarlierOnABareFace is { } face
				? CrackWidthCopy.NotSizedOnACrackedBareFace(face.Face, face.FaceName) : null;

			var notImplementedNote = SectionCheckEngine.CombineNotes(
				_unbuiltCaseNames.Count > 0
					? CrackWidthCopy.BondedTendonCrackWidthNotImplemented(CaseNames.EachOnce(_unbuiltCaseNames))
					: null,
				_tendonsAloneInBandCaseNames.Count > 0
					? CrackWidthCopy.TendonsAloneInBandNotImplemented(CaseNames.EachOnce(_tendonsAloneInBandCaseNames))
					: null);

			// When the count of incomplete cases equals the count of evaluated cases, one sentence
			// covers them all instead of listing every name.
			var couldNotCompleteNote = _couldNotCompleteCaseNames.Count > 0
				? _couldNotCompleteCaseNames.Count == evaluatedCases.Count
					? CrackWidthCopy.CouldNotCompleteForAnyCase(viaWord)
					: CrackWidthCopy.CouldNotCompleteFor(CaseNames.EachOnce(_couldNotCompleteCaseNames))
				: null;

			var caveat = SectionCheckEngine.CombineNotes(notes, onABareFace);
			// This is true only when a case governs with utilization above 1.0. It is what lets a
			// failure override the not-implemented and bare-face rows.
			var informationInsteadOfAVerdict = _governingLoadCase is not null
				&& _governingUtilization.Exceeds(1.0);

			// A note is information, not a verdict: when a case fails, the governing
			// row must speak for the failing case, not be swallowed by a
			// not-implemented classification.
			if (notImplementedNote is not null && !informationInsteadOfAVerdict)
			{
				return ctx.NotImplemented(notImplementedNote, appliedTo, codePrescribedState);
			}

			// The governing case is null on this path, so the name and id come from the widest
			// unlimited result, or fall back to "-" and Guid.Empty.
			if (couldNotCompleteNote is not null && _governingLoadCase is null)
			{
				return ctx.CouldNotEvaluate(
					_governingLoadCase?.Name ?? _widestUnlimited?.LoadCaseName ?? "-",
					_governingLoadCase?.Id ?? _widestUnlimited?.LoadCaseId ?? Guid.Empty, couldNotCompleteNote,
					evaluated.CodePrescribedHasCombinations, (IPopupDesignResult?)_governingRichCrack ?? _widestUnlimited?.Result,
					caveat, appliedTo, codePrescribedState);
			}

			if (_crackedEarlierOnABareFace is { } notSizedOnCrackedBareFace && !informationInsteadOfAVerdict)
			{
				// The utilization is zero and there is no result, because the width on this face
				// was not sized. The row only carries the information wrapper.
				var result = ctx.Row(0.0, notSizedOnCrackedBareFace.LoadCase.Name, notSizedOnCrackedBareFace.LoadCase.Id,
					null, notes, appliedTo, codePrescribedState,
					evaluated.CodePrescribedHasCombinations, null, publishedComparison: null);
				return ctx.InformationOutsideTheClauseScope(result,
					CrackWidthCopy.NotSizedOnACrackedBareFace(notSizedOnCrackedBareFace.Face, notSizedOnCrackedBareFace.FaceName),
					CrackWidthCopy.NotSizedOnACrackedBareFaceWhy(notSizedOnCrackedBareFace.Face, notSizedOnCrackedBareFace.FaceName),
					new InformationFigure.Withheld());
			}

			if (noLimitCaveat is not null)
			{
				// If no case produced an unlimited result but every case was compression-only,
				// the reassurance is genuine: the section never cracks and the clause is met.
				var zero = _widestUnlimited?.Result ?? (_compressionOnlyCaseNames.Count == evaluatedCases.Count
					? SectionCheckEngine.BuildZeroCrackWidthWithoutLimit(CaseNames.EachSentenceOnce(_skippedCaseNotes))
					: null);
				// With no result at all, nothing is reported. Otherwise the first evaluated case
				// stands in for the name when every case was compression-only.
				return zero is null
					? ctx.NothingToCheck(noLimitCaveat, appliedTo, codePrescribedState, null, default)
					: ctx.InformationWithoutALimit(noLimitCaveat,
						_widestUnlimited?.LoadCaseName ?? evaluatedCases[0].Name,
						_widestUnlimited?.LoadCaseId ?? evaluatedCases[0].Id,
						zero, caveat, appliedTo, codePrescribedState,
						evaluated.CodePrescribedHasCombinations);
			}

			if (_governingLoadCase is null && _compressionOnlyCaseNames.Count != evaluatedCases.Count)
			{
				// Compression-only cases cannot crack, so they need no governing crack width.
				// If every case was compression-only, skip this and emit the zero-crack-width
				// row below instead.
				return ctx.NothingToCheck(
					_skippedCaseNotes.Count != 0
						? CaseNames.EachSentenceOnce(_skippedCaseNotes)
						: CrackWidthCopy.NoTensileRebarStress(viaWord), appliedTo, codePrescribedState, null, default);
			}

			// Every case produced a result but none cracked: emit a zero-crack-width
			// row so the check summary and report disclose it.
			var governingInputLoadCase = _governingLoadCase ?? evaluatedCases[0];
			IPopupDesignResult? governingResult = _governingLoadCase is null
				? SectionCheckEngine.BuildZeroCrackWidthResult(_allowableCrackWidth!)
				: _governingRichCrack;

			// A cracked face that carries no steel governs unbounded, with its remedy stated.
			RowUtilization governingUtilization = _governingLoadCase is null
				? new RowUtilization.Measured(0.0)
				: _governingRichCrack is null && _crackedBareFaceCaseNames.Count > 0
					? new RowUtilization.Unbounded(new UnboundedCause.Stated(
						CrackWidthCopy.CrackedFaceCarriesNoSteel(CaseNames.EachOnce(_crackedBareFaceCaseNames)),
						"Add bars or bonded strands"))
					: _governingUtilization;

			// The not-implemented note still reaches the row here when a failing case kept it from
			// returning early.
			var completeRow = ctx.Row(
				governingUtilization, governingInputLoadCase.Name, governingInputLoadCase.Id,
				governingResult, caveat, appliedTo, codePrescribedState,
				evaluated.CodePrescribedHasCombinations, notImplementedNote,
				publishedComparison: null);

			// A case that could not be completed marks the whole check Incomplete
			// beside the row that was answered.
			return couldNotCompleteNote is not null
				? ctx.BesideCasesWithNoAnswer(completeRow, couldNotCompleteNote,
					() => throw new System.Diagnostics.UnreachableException($"A crack-width row resolved to {completeRow.Status}: Row only ever returns Pass or Fail."))
				: completeRow;
		}


		/// <summary>
		/// A walk takes precedence over the stiffness. Without a walk, long-term stiffness still
		/// names its section, while at-loading stiffness gives only a number.
		/// </summary>
		private static SteelStressOrigin StressOriginOf(
			CrackedSectionWalk? walk, ConcreteStiffness stiffness, Point bar) => (walk, stiffness) switch
		{
			(not null, _) => new SteelStressOrigin.OnTheCrackedSection(walk, bar),
			(_, ConcreteStiffness.LongTerm longTerm) => new SteelStressOrigin.OnTheLongTermSection(longTerm),
			(_, ConcreteStiffness.AtLoading) => new SteelStressOrigin.NumberOnly(),
		};


		/// The centroids of the bars below the elastic centroid, or of every bar
		/// where none lies below it.
		private IEnumerable<Point> BarsBelowTheElasticCentroid()
		{
			var allCentroids = _section.LumpedReinforcementGeometries
				.Select(bar => bar.Centroid)
				.ToList();
			var centroidsBelow =
				allCentroids.Where(centroid => centroid.Y < _section.ElasticCentroid.Y).ToList();
			// If no bar lies below the elastic centroid, every bar is returned, so the result is
			// never empty while the section has bars.
			return centroidsBelow.Count > 0 ? centroidsBelow : allCentroids;
		}


		/// The effective tension depth of the tie face, measured to the bar layers
		/// that lie in its band.
		private EffectiveTensionDepth TieFaceDepthOverLayers(IReadOnlyList<ISlabBarLayer> layers,
			TensionFace tensionFace, EffectiveTensionDepthRule depthRule)
		{
			// The band is taken at zero angle, and only the layers that fall inside the cover
			// fringe set the measured depth.
			var (coverFringe, treatedEffectiveTensionDepth) = ZalroNo.Section.DesignCodes.Eurocode2.CrackWidthNaFrame.TieFaceBand(
				_section, Angle.Zero, tensionFace, depthRule);
			return treatedEffectiveTensionDepth.MeasuredTo(
				ZalroNo.Section.DesignCodes.Eurocode2.SLS.SlabBarLayerBands.InBand(layers, _section, coverFringe));
		}


		/// One combination, solved and walked. Null where the section has no elastic
		/// state for the solved combination, or the combination has no service
		/// stress actions.
		private CrackedSectionWalk? WalkOf(ConcreteSection section, ConcreteStiffness stiffness,
			SelfConsistentCrackedResult solved, DesignActions actions, IDesignCase loadCase)
		{
			var state = section.ElasticStateOf(solved);
			// Without an elastic state no action case is built, and the walk is null.
			var actionCase = state is not null
				? StressActions.OfServiceCombination(loadCase.LimitState)
				: null;
			return actionCase is not null
				? new CrackedSectionWalk(state!, actions, actionCase,
					this._axes, PerMetreUnits.For(this._project.IsSlab), stiffness)
				: null;
		}


		/// Fctm / Ecm / origin for a bar: the topping's own choice where the topping
		/// carries the bar, the plate's otherwise.
		private (Pressure Fctm, Pressure Ecm, CrackedStateOrigin Origin) ConcreteAround(ReinforcementStress bar) =>
			_states is CrackedStates.Staged state
				&& bar.SourceGeometry is { } cpGeom && state.Composite.Topped.Topping.Contains(cpGeom)
				? (Pressure.FromMegapascals(state.Composite.Cast.Grade.Fctm_MPa.Value),
					this._designCode.Version.SecantModulus(state.Composite.Cast.Grade).Value,
					new CrackedStateOrigin.StagedInTheTopping())
				: (_fctm, _Ecm, _crackedState);


		/// Threads crackedState into the parameters, sizes the crack, records the
		/// ranking utilization, tracks the governing member, and assembles the outcome.
		private CrackWidthCaseOutcome Size(IDesignCase loadCase, CrackTensionFace face,
			CrackedStateOrigin crackedState, CrackWidthParameters crackParams)
		{
			// The given crackedState replaces whatever state the parameters already carried.
			crackParams = crackParams with { CrackedState = crackedState };

			// No limit to test the crack against: the width is sized for the record
			// and reported without a verdict.
			if (_allowableCrackWidth is not { } allowableCrackWidth)
			{
				var unlimited = new CrackWidthCaseOutcome.ComputedWithoutLimit(
					loadCase.Id, loadCase.Name, face,
					EC2CrackWidthChecker.Size(_designCode.Version, _designCode.NationalAnnex, crackParams));
				// The comparison is strict, so among equal widths the first case sized is kept.
				if (_widestUnlimited is null || unlimited.Result.W_k.Value > _widestUnlimited.Result.W_k.Value)
				{
					_widestUnlimited = unlimited;
				}

				return unlimited;
			}

			var richResult = EC2CrackWidthChecker.Check(
				_designCode.Version, _designCode.NationalAnnex, crackParams, allowableCrackWidth);
			// The ranking utilization is recorded for every limited case, not only for the one
			// that governs.
			_rich.SetRankingUtilization(DesignCheckType.SlsCrackWidth, loadCase.Id, richResult.UtilizationRatio);

			var caseUtilization = RowUtilization.Of(richResult.UtilizationRatio,
				new UnboundedCause.InItsDeficitShape());
			// The comparison is strict, so an equal utilization leaves the earlier governing case
			// in place.
			if (caseUtilization.CompareTo(_governingUtilization) > 0)
			{
				_governingUtilization = caseUtilization;
				_governingLoadCase = loadCase;
				_governingRichCrack = richResult;
			}

			return new CrackWidthCaseOutcome.Computed(loadCase.Id, loadCase.Name, face, richResult);
		}


		/// A combination with no crack-control steel on its tension face. Where a
		/// limit applies and some SLS combination cracks that face, the case ranks
		/// with unbounded utilization; otherwise it is skipped with a note.
		private CrackWidthCaseOutcome NoSteelOnTensionFace(IDesignCase loadCase, BendingSense face)
		{
			if (_allowableCrackWidth is not null && FaceCracks(face))
			{
				_crackedBareFaceCaseNames.Add(loadCase.Name);
				// Positive infinity ranks this case above any sized width.
				_rich.SetRankingUtilization(DesignCheckType.SlsCrackWidth, loadCase.Id, double.PositiveInfinity);
				// A bare face takes over only from an empty or a measured governing case. An
				// earlier unbounded case keeps its place.
				if (_governingLoadCase is null || _governingUtilization is RowUtilization.Measured)
				{
					_governingUtilization = new RowUtilization.Unbounded(new UnboundedCause.InItsDeficitShape());
					_governingLoadCase = loadCase;
					// The rich crack is cleared so Conclude can tell that an unbounded governing
					// case came from a bare face and state that remedy.
					_governingRichCrack = null;
				}
			}
			else
			{
				_skippedCaseNotes.Add(CrackWidthCopy.NoCrackControlSteelOnTensionFace(loadCase.Name));
			}

			return NotSized(loadCase, "No crack-control steel on the tension face");
		}


		/// Null unless the tension steel lies only beyond mid-depth on a face no SLS
		/// combination cracks; there the project's beyond-mid-depth cracking setting
		/// decides whether the case is skipped.
		private CrackWidthCaseOutcome.NotSized? UnsizedBeyondMidDepth(IDesignCase loadCase,
			CrackWidthNaFrame.TensionSteelPlace steel, BendingSense face)
		{
			// Null tells the caller to go on and size the case.
			if (steel is not CrackWidthNaFrame.TensionSteelPlace.OnlyBeyondMidDepth || FaceCracks(face))
			{
				return null;
			}

			// The flag is raised before the switch, so it is recorded even when the setting leads
			// to sizing.
			_rich.BeyondMidDepthCrackingDecides = true;
			return _project.BeyondMidDepthCracking switch
			{
				BeyondMidDepthCracking.DeterminedNotPossible => SkippedOnAnUncrackedFace(loadCase),
				BeyondMidDepthCracking.AlwaysCracked => null,
			};
		}


		private CrackWidthCaseOutcome.NotSized SkippedOnAnUncrackedFace(IDesignCase loadCase)
		{
			_skippedCaseNotes.Add(CrackWidthCopy.UncrackedFaceSteelBeyondMidDepth(loadCase.Name));
			return NotSized(loadCase, "No SLS combination cracks the tension face, and its steel lies beyond mid-depth");
		}


		/// Whether any SLS combination cracks the face. The set of cracked faces is
		/// built once, the first time it is asked for.
		private bool FaceCracks(BendingSense face) =>
			(_crackedFaces ??= _slsAllCases
				.Where(lc => _stressCache.TryGetValue(lc.Id, out var analysis)
					&& (analysis.IsCracked || analysis.ConcreteStressField.GetMaxStress().Item2 > _crackingStress))
				.Select(lc => DesignActions.For(lc.Forces, this._project.MemberType))
				.Select(a => _section.UncrackedTensionFace(a.N, a.Mx)).ToHashSet()).Contains(face);


		/// <summary>
		/// Each compression-only case is counted by name. Conclude compares that count with the
		/// evaluated cases to decide whether a zero-width row is reported.
		/// </summary>
		private CrackWidthCaseOutcome.Settled SettledInCompression(IDesignCase loadCase, string note, string fact)
		{
			_skippedCaseNotes.Add(note);
			_compressionOnlyCaseNames.Add(loadCase.Name);
			return new CrackWidthCaseOutcome.Settled(loadCase.Id, loadCase.Name, fact);
		}


		private static CrackWidthCaseOutcome.NotSized NotSized(IDesignCase loadCase, string reason) =>
			new(loadCase.Id, loadCase.Name, reason);
	}


	/// What "the element's bars evaluated at the cracked state of this combination"
	/// is evaluated AGAINST, carried as one value instead of two nullable parameters
	/// whose agreement nothing could name.
	private abstract partial record CrackedStates
	{
		/// <summary>
		/// The private constructor limits the variants to the nested records.
		/// </summary>
		private CrackedStates() { }

		/// The plane model of the section.
		public sealed record OfTheSection : CrackedStates
		{
			public OfTheSection()
			{
			}
		}

		/// The composite model, with the faces the SLS combinations crack.
		public sealed partial record Staged(SectionStaging.Composite Composite, IReadOnlySet<BendingSense> CrackedFaces) : CrackedStates;
	}
}
