using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

/// Reapplies a stored strand rung, then the sawn ends take their strands away. The rung
/// itself is untouched; the slab is what decides.
public sealed record StrandPatternPick
{
	private readonly HollowCoreProfile profile             = null!;
	private readonly ProfileStrandLadder ladder            = null!;
	private readonly StrandAlternative alternative         = null!;
	private readonly StrandPattern pattern                 = null!;
	private readonly FittingSlab? sawn = null;

	public required HollowCoreProfile  Profile     { get => this.profile!;     init => this.profile     = value; }
	public required ProfileStrandLadder Ladder     { get => this.ladder!;      init => this.ladder      = value; }
	public required StrandAlternative  Alternative { get => this.alternative!; init => this.alternative = value; }
	public required StrandPattern      Pattern     { get => this.pattern!;     init => this.pattern     = value; }
	public FittingSlab? Sawn                      { get => this.sawn;         init => this.sawn        = value; }

	/// Positions of the drawn pattern still on the slab end, in pattern order.
	public ImmutableArray<int> KeptIndices
	{
		// With nothing sawn, every index is kept. The indices point into the drawn order, so
		// Positions and RemovedBySaw stay consistent only while Pattern.Positions enumerates in
		// the same order on each read.
		get
		{
			var drawn = this.Pattern.Positions.ToImmutableArray();

			// The freshly built array is wrapped without a copy. No other reference to it exists,
			// so it cannot change behind the immutable view.
			return ImmutableCollectionsMarshal.AsImmutableArray (
				Enumerable.Range (0, drawn.Length)
				          .Where (i => this.Sawn is not { } a || this.FateOf (a, drawn [i]) is SawnStrandFate.Kept)
				          .ToArray());
		}
	}

	/// Where the draws end up on this piece: each kept strand moved to its slab-end
	/// position, or the drawn position when nothing is sawn.
	public ImmutableArray<StrandPosition> Positions
	{
		// The output follows KeptIndices one for one. The count shrinks by the strands the saw
		// takes, and the order stays that of the drawing.
		get
		{
			var drawn = this.Pattern.Positions.ToImmutableArray();

			return ImmutableCollectionsMarshal.AsImmutableArray (
				this.KeptIndices.Select (i => this.Sawn is { } a ? a.Moved (drawn [i]) : drawn [i])
				                .ToArray());
		}
	}

	/// What the saw takes off the end of the drawn pattern. Empty when nothing is sawn.
	public ImmutableArray<StrandPosition> RemovedBySaw
	{
		// This is the complement of KeptIndices in drawn order. Positions plus RemovedBySaw
		// together hold one entry per drawn strand.
		get
		{
			var kept = this.KeptIndices.ToHashSet();

			return ImmutableCollectionsMarshal.AsImmutableArray (
				this.Pattern.Positions.Where ((_, i) => !kept.Contains (i)).ToArray());
		}
	}

	/// <summary>
	/// A strand's fate depends only on its X position and the alternative's diameter. Its height
	/// plays no part.
	/// </summary>
	private SawnStrandFate FateOf (FittingSlab slab, StrandPosition position)
		=> slab.FateOf (position.X_mm, this.Alternative.Diameter_mm);

	/// <summary>
	/// A null cut clears any earlier sawing, so a pick can be returned to its unsawn state.
	/// </summary>
	public StrandPatternPick SawnWith (SlabCut? cut)
		=> cut is null
			? this with { Sawn = null }
			: (FittingSlab.Of (this.Profile, cut).SlabOrNull is { } slab ? this with { Sawn = slab } : null!);

	/// The pre-load the drawer named for this rung, when the drawing gives one.
	public double? InitialStressFromForce_MPa => this.Pattern.InitialStressFrom (this.Alternative);

	/// What the firm's other drawings say about the pre-load, for when the rung in hand
	/// names none.
	/// 
	/// Read off the registered profiles of the same firm on other drawings, for the same
	/// strand. Null unless they agree on exactly one force per strand.
	public OtherDrawingPrestress? InitialStressOnOtherDrawings
	{
		get
		{
			// A rung that names its own force never borrows one. Its pre-load comes from
			// InitialStressFromForce_MPa instead.
			if (this.Pattern.ForcePerStrand_kN is not null)
				return null;

			// Candidates are the same firm's other profiles. When this profile has a drawing
			// number, profiles on that same drawing are also left out, so the borrowed force comes
			// from a different drawing. Diameter, area, symbol and grade must all match before a
			// rung's forces count.
			var agreed = HollowCoreProfileCatalog.All
			   .Where (other => other.Manufacturer == this.Profile.Manufacturer
			                    && other.Id != this.Profile.Id
			                    && (this.DrawingNumber is null || other.DrawingNumber != this.DrawingNumber))
			   .SelectMany (other => other.StrandLadder?.Alternatives ?? ImmutableArray<StrandAlternative>.Empty)
			   .Where (strand => strand.Symbol            == this.Alternative.Symbol
			                     && strand.AreaPerStrand_mm2 == this.Alternative.AreaPerStrand_mm2
			                     && strand.Diameter_mm       == this.Alternative.Diameter_mm
			                     && strand.PublishedGrade    == this.Alternative.PublishedGrade)
			   .SelectMany (strand => strand.Patterns)
			   .Select (p => p.ForcePerStrand_kN)
			   .OfType<double>()
			   .Distinct()
			   .Take (2).ToArray();

			// Take (2) above lets this pattern tell the cases apart. No published force, or two or
			// more distinct forces, gives null, so a borrowed pre-load is offered only when the
			// firm's other drawings agree on exactly one value. Distinct compares the doubles
			// exactly, so forces that differ only in rounding count as disagreeing.
			if (agreed is not [var force])
				return null;

			const string unit = "kN";

			var producer = this.Profile.Manufacturer;
			var drawing = SectionPickerCopy.TensioningStressFromOtherDrawings (producer);

			var p = new Var (
				SymbolDef.Simple ("F", "p"), force, unit) {
				Label      = "published force per strand",
				Annotation = drawing,
			};

			// The stress step is built from this alternative's area, not the area of the drawing
			// the force came from. The two areas are equal here only because the filter above
			// demands it.
			return new OtherDrawingPrestress (
				Producer: producer, force, InitialStressFromForce.Step (p, this.Alternative.AreaPerStrand_mm2,
				                                                        "Tensioning stress from the published force per strand"));
		}
	}

	/// Whether the prestressing amounts to exactly this strand. Strand geometry is overdrawable,
	/// so what defines the strand is whether the layout's strands reproduce the rung:
	/// diameter and area.
	internal bool HasSameStrandAs (PrestressingState prestressing)
		=> prestressing.Layout is DiscreteStrands { IndividualStrandDiameter_mm: var d } strands
			&& d == this.Alternative.Diameter_mm
			&& InitialStressFromForce.UniformAreaPerStrand_mm2 (prestressing.Layout) == this.Alternative.AreaPerStrand_mm2;

	/// <summary>
	/// This reads the field directly. Like the other field reads in Origin, it assumes the required
	/// Profile was set.
	/// </summary>
	public string? DrawingNumber => this.profile.DrawingNumber;

	/// <summary>
	/// Cut is null when nothing is sawn. Passing this origin back through Resolve then yields an
	/// unsawn pick again.
	/// </summary>
	public StrandPatternOrigin.Published Origin
		=> new()
		{
			ProfileId         = this.profile.Id,
			Rung              = this.pattern.Name,
			AlternativeSymbol = this.alternative.Symbol,
			CatalogRevision   = 5,
			Source            = this.profile.Source.Citation,
			Cut               = this.sawn?.Cut
		};

	public static StrandPatternPick? Resolve (HollowCoreProfile profile, StrandPatternOrigin.Published origin)
	{
		ArgumentNullException.ThrowIfNull (origin);

		// The rung is looked up first and the cut applied after. A rung that no longer exists
		// gives null before any sawing is tried.
		return Resolve (profile, origin.Pattern)?.SawnWith (origin.Cut);
	}

	/// The rung a geometry was drawn from, on the given profile, with the end cut the
	/// geometry carries, so the sawn frame comes back as it was left. Null when the
	/// profile no longer has the rung.
	public static StrandPatternPick? ResolveOn (
		GeometryState geometry, HollowCoreProfile profile, StrandPatternRef reference)
		=> Resolve (profile, reference)?.SawnWith (GeometryOriginStandings.CitationOf (geometry)?.Cut);

	/// The rung the state remembers, off `profile`.
	///
	/// Null when the profile has no ladder, or no rung goes by that name any more.
	public static StrandPatternPick? Resolve (HollowCoreProfile profile, StrandPatternRef reference)
	{
		ArgumentNullException.ThrowIfNull (profile);
		ArgumentNullException.ThrowIfNull (reference);

		// Each link can fail on its own: the profile has no ladder, no alternative carries the
		// symbol, or that alternative has no rung by the name. Any of these gives null.
		if (profile.StrandLadder is not { } ladder
			|| ladder.BySymbol (reference.AlternativeSymbol) is not { } alternative
			|| alternative.Pattern (reference.Rung) is not { } pattern)
			return null;

		return new()
		{
			Profile     = profile,
			Ladder      = ladder,
			Alternative = alternative,
			Pattern     = pattern
		};
	}

	/// Puts the drawing onto the prestressing, as a discrete strand layout.
	public PrestressingState ApplyTo (PrestressingState prestressing)
	{
		ArgumentNullException.ThrowIfNull (prestressing);

		// The alternative's own grade wins. The fallback grade is used only when the alternative
		// publishes none, and it also picks the app-default pre-load below.
		var grade = this.Alternative.PublishedGrade ?? "Y1860S";

		// The pre-load. Reapplying the same strand must not wipe what was taken over or
		// typed by hand: the drawing's tensioning stress replaces it only when the force
		// alone determines it.
		var (defaultStress, initialOrigin) = this.InitialStressFromForce_MPa is { } stress
			? (stress, new InitialStressOrigin.OnTheDrawing())
			: PrestressPremises.For (prestressing).InitialStressOrigin.Match (
				                                                              _ => (InitialStressOrigin.AppDefault_MPa (grade), new InitialStressOrigin.NotStated()),
				                                                              _ => (InitialStressOrigin.AppDefault_MPa (grade), new InitialStressOrigin.NotStated()),
				                                                              _ => (InitialStressOrigin.AppDefault_MPa (grade), new InitialStressOrigin.NotStated()),
				                                                              taken => prestressing.StrandPattern is StrandPatternOrigin.Published from
				                                                             && from.ProfileId       == this.profile.Id
				                                                             && from.AlternativeSymbol == this.alternative.Symbol
					                                                                ? (prestressing.DefaultInitialStress_MPa, taken)
					                                                                : (InitialStressOrigin.AppDefault_MPa (grade), new InitialStressOrigin.NotStated()),
				                                                              _ => (InitialStressOrigin.AppDefault_MPa (grade), new InitialStressOrigin.NotStated()),
				                                                              typed => PrestressPremises.InitialStressIsTyped (prestressing)
					                                                                ? (prestressing.DefaultInitialStress_MPa, typed)
					                                                                : (InitialStressOrigin.AppDefault_MPa (grade), new InitialStressOrigin.NotStated()),
				                                                              perStrand => (InitialStressFromForce.Typed (perStrand.Force_kN, this.Alternative.AreaPerStrand_mm2).Evaluate(), (InitialStressOrigin)perStrand)
			                                                             );

		// A release strength on the ladder replaces the transfer basis but keeps the age at
		// transfer already on the prestressing, and its origin is then left null. Without one,
		// both values come from OnADrawingStatingNone.
		var (transferBasis, strengthOrigin) = this.Ladder.ReleaseStrength_MPa is { } ladderStrength
			? (TransferBasis : new TransferBasis.ByStrength (ladderStrength, prestressing.TransferBasis.AgeAtTransfer_days),
				StrengthAtTransferOrigin : null)
			: StrengthAtTransferOrigin.OnADrawingStatingNone (prestressing);

		// The layout is built from Positions, so strands lost to the saw never reach the
		// prestressing. Every strand gets this alternative's area, diameter and the chosen
		// pre-load.
		return prestressing with
		{
			StrandPattern               = this.Origin,
			Layout                      = DiscreteStrands.Uniform (this.Positions
			                                                          .Select (p => StrandState.Create (p.X_mm, p.Y_mm)),
			                                                       this.Alternative.AreaPerStrand_mm2, defaultStress, this.Alternative.Diameter_mm),
			DefaultInitialStress_MPa    = defaultStress,
			InitialStressOrigin         = initialOrigin!,
			StrandGrade                 = grade,
			TransferBasis               = transferBasis,
			StrengthAtTransferOrigin    = strengthOrigin,

			// A wired layout no longer carries the app default.
			AppDefaultStrandGrade = null
		};
	}

	/// The published force behind a drawing's pre-load, as the evaluation step that says
	/// where this pre-load came from — for the result views, which evaluate it and show
	/// how. Null when the rung names no force.
	public StepExpr? InitialStressDerivation
		=> this.PublishedForce is { } force
			? InitialStressFromForce.Step (force, this.Alternative.AreaPerStrand_mm2,
			                               "Tensioning stress from the published force per strand")
			: null;

	/// The drawing the pre-load was computed from, in the catalog's own words.
	public string? InitialStressSource
		=> this.PublishedForce?.Annotation;

	/// The force the rung publishes for one strand, named and to its decimals — the
	/// starting point of the derivation.
	private Var? PublishedForce
		=> this.Pattern.ForcePerStrand_kN is { } force
			? new Var (SymbolDef.Simple ("F", "p"), force, "kN") {
			                                                      Label             = "published force per strand",
			                                                      Annotation        = this.DrawingNumber is { } number
				                                                                          ? PrestressCopy.ForcePerStrandOnDrawing (number)
				                                                                          : "Force per strand, stated on the producer's drawing.",
			                                                      MandatoryDecimals = 0,
			                                                      OptionalDecimals  = 2,
			                                                     }
			: null;
}

/// What the other registered drawings of the profiles' firm state as their pre-load for a
/// rung of this one — for the rungs whose own spelling prints none.
public sealed record OtherDrawingPrestress (string Producer, double Force_kN, StepExpr Stress);
