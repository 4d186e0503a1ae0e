/*
 * Models the stress a bonded tendon carries when the concrete around it is at zero strain, as
 * effective prestress plus the tendon modulus times the compressive concrete strain at the tendon,
 * and renders that sum as a labelled expression whose evaluation also gives the numeric stress.
 * Factory methods build an instance from one strand or combine several into weighted equivalents,
 * reading the prestress convention from a prestressed section. Instances are immutable, and ReadAt
 * copies one to another instant or characteristic reading, which changes only the symbol, label
 * and explanation, not the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DesignCodes.Eurocode2.Prestress.PrestressStatedUnderCopy;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

public sealed record TendonStressAtZeroConcreteStrain
{
    public TendonStressAtZeroConcreteStrain(Pressure SigmaPm, Pressure Ep, double CompressiveConcreteStrain, PrestressStatedUnder StatedUnder, PrestressAppliedTo AppliedTo)
    {
        this.SigmaPm = SigmaPm;
        this.Ep = Ep;
        this.CompressiveConcreteStrain = CompressiveConcreteStrain;
        this.StatedUnder = StatedUnder;
        this.AppliedTo = AppliedTo;
        // Every instance starts at the after-all-losses instant with no characteristic reading and
        // the staged-state flag false; ReadAt or an init setter changes them.
        Instant = new PrestressInstant.AfterAllLosses();
    }
    public Pressure SigmaPm { get; init; }
    public Pressure Ep { get; init; }
    public double CompressiveConcreteStrain { get; init; }
    public PrestressStatedUnder StatedUnder { get; init; }
    public PrestressAppliedTo AppliedTo { get; init; }
    /// <summary>
    /// Read the tendon stress in the uncracked staged state the crack opens from.
    /// </summary>
    public bool ReadInTheUncrackedStagedState { get; init; }
    /// <summary>The prestress instant, after all losses by default.</summary>
    public PrestressInstant Instant { get; init; }
    /// <summary>
    /// The characteristic value effective prestress is read at, if any.
    /// </summary>
    public CharacteristicPrestressReading? AtCharacteristic { get; init; }
    /// <summary>Read the stress at another instant, or at a characteristic value of the prestress.</summary>
    public TendonStressAtZeroConcreteStrain ReadAt(PrestressInstant instant, CharacteristicPrestressReading? atCharacteristic) =>
        this with { Instant = atCharacteristic?.Mean ?? instant, AtCharacteristic = atCharacteristic };
    /// <summary>
    /// Without a characteristic reading the symbol is the one the instant defines; otherwise a
    /// lower reading gives the inf subscript and an upper one the sup subscript.
    /// </summary>
    SymbolDef StressSymbol =>
        AtCharacteristic is null ? Instant.TendonStress :
            AtCharacteristic.Lower ? @"\sigma_{\mathrm{pk},\mathrm{inf}}" : @"\sigma_{\mathrm{pk},\mathrm{sup}}";
    /// <summary>
    /// Writes the characteristic factor to two decimals before the instant's symbol, so R = 0.9
    /// reads 0.90; the invariant culture keeps a decimal point whatever the machine locale.
    /// </summary>
    string? AtCharacteristicExplanation =>
        AtCharacteristic is { } c ? string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"{c.R:0.00}·${Instant.TendonStress.ToLaTeX()}$, EC2 5.10.9.") : null;
    public Expr AsExpr()
    {
        // The staged-state flag outranks every other label choice; after it comes a characteristic
        // reading, then an instant at a stage that has a value, then the plain label.
        var stress = Expr.Var(StressSymbol, SigmaPm.Megapascals, "MPa") with
        {
            Label = !ReadInTheUncrackedStagedState
                ? AtCharacteristic is { Lower: var lower }
                    ? "effective prestress at the " + (lower ? "lower" : "upper") + " characteristic value"
                    : Instant is PrestressInstant.AtStage { Stage: not null } stage
                        ? "effective prestress " + stage.When
                        : "effective prestress"
                : "tendon stress before cracking",
            Explanation = ReadInTheUncrackedStagedState
                ? "Tendon stress in the uncracked staged state the crack opens from."
                : AtCharacteristicExplanation,
        };
        var modulus = Expr.Var("E_p", Ep.Megapascals, "MPa") with { Label = "tendon elastic modulus" };
        var strain = new Var(@"\varepsilon_{\mathrm{ce}}", CompressiveConcreteStrain) with
        {
            Label = "concrete strain at the tendon",
            Explanation = ReadInTheUncrackedStagedState
                ? "Concrete strain at the tendon in the uncracked staged state the crack opens from, compression positive."
                : ZalroNo.Section.DesignCodes.Eurocode2.Prestress.PrestressStatedUnderCopy.ConcreteStrainAtTheStrand(StatedUnder, AppliedTo)
        };
        // The sum evaluates in MPa, for example 1000 MPa plus 195000 MPa times a strain of 0.0005
        // gives 1097.5 MPa.
        return stress + modulus * strain;
    }
    /// <summary>The same equation with the modulus and the stress as the caller's symbols — a design's own indexed leaves.</summary>
    public Expr AsExpr(Expr strandModulus_GPa, int? index, string stressExplanation)
    {
        // The caller's modulus is in GPa, so its value is scaled by 1000 and must match Ep within
        // a relative tolerance of 1e-9, otherwise the call throws.
        if (Math.Abs(strandModulus_GPa.Evaluate() * 1000 - Ep.Megapascals) > 1e-9 * Ep.Megapascals)
            throw new ArgumentException($"The strand modulus leaf reads {strandModulus_GPa.Evaluate()} GPa, not this tendon's {Ep.Gigapascals} GPa.", nameof(strandModulus_GPa));
        var stress = Expr.Var(SymbolDef.Natural("σ_pm").Indexed(index), SigmaPm, PressureUnit.Megapascal) with
        {
            Label = "effective prestress",
            Explanation = stressExplanation,
        };
        var strain = Expr.Strain(SymbolDef.Natural("ε_ce").Indexed(index), CompressiveConcreteStrain) with
        {
            Label = "concrete strain at the tendon",
            Explanation = ReadInTheUncrackedStagedState
                ? "Concrete strain at the tendon in the uncracked staged state the crack opens from, compression positive."
                : ZalroNo.Section.DesignCodes.Eurocode2.Prestress.PrestressStatedUnderCopy.ConcreteStrainAtTheStrand(StatedUnder, AppliedTo)
        };
        return stress + strandModulus_GPa * strain;
    }
    /// <summary>
    /// Evaluates the first AsExpr overload, so the numeric stress and the rendered equation come
    /// from one computation.
    /// </summary>
    public Pressure Stress => Pressure.FromMegapascals(AsExpr().Evaluate());
    /// <summary>The stress a bonded strand of the section carries at zero concrete strain.</summary>
    public static TendonStressAtZeroConcreteStrain Of(ConcreteSection section, StrandGeometry bondedStrand) =>
        new(bondedStrand.Material.PrestressStress, bondedStrand.Material.ElasticModulus,
            section.DecompressionStrainAt(bondedStrand), StatedUnderOf(section), AppliedToOf(section));
    /// <summary>The area-weighted stress of several bonded strands.</summary>
    public static TendonStressAtZeroConcreteStrain AreaWeighted(ConcreteSection section, IReadOnlyCollection<StrandGeometry> bondedStrands)
    {
        // An empty collection makes every sum zero, so the divisions give NaN rather than
        // throwing.
        var area = bondedStrands.Sum(static s => s.Area.SquareMillimeters);
        // Stress and modulus are weighted by area and the strain by E times A, so Ep times the
        // strain equals the area-weighted sum of each strand's E times strain and the combined
        // stress is the area-weighted mean of the strands' own stresses. Example: areas 100 and
        // 150 mm² at 1000 and 1100 MPa give 1060 MPa.
        return new TendonStressAtZeroConcreteStrain(
            Pressure.FromMegapascals(bondedStrands.Sum(static s => s.Material.PrestressStress.Megapascals * s.Area.SquareMillimeters) / area),
            Pressure.FromMegapascals(bondedStrands.Sum(static s => EsDotAs(s)) / area),
            bondedStrands.Sum(s => section.DecompressionStrainAt(s) * EsDotAs(s)) / bondedStrands.Sum(static s => EsDotAs(s)),
            StatedUnderOf(section), AppliedToOf(section));
    }
    static double EsDotAs(StrandGeometry s) => s.Material.ElasticModulus.Megapascals * s.Area.SquareMillimeters;
    /// <summary>
    /// Both helpers throw ArgumentException for a section that is not a PrestressedSection, so Of
    /// and AreaWeighted reject such sections.
    /// </summary>
    public static PrestressStatedUnder StatedUnderOf(ConcreteSection section) =>
        section is PrestressedSection prestressed
            ? prestressed.PrestressStatedUnder
            : throw new ArgumentException("A bonded tendon sits only in a prestressed section.", nameof(section));
    public static PrestressAppliedTo AppliedToOf(ConcreteSection section) =>
        section is PrestressedSection prestressed
            ? prestressed.PrestressAppliedTo
            : throw new ArgumentException("A bonded tendon sits only in a prestressed section.", nameof(section));
    /// <summary>
    /// Deconstructs only the five constructor values; Instant, AtCharacteristic and the
    /// staged-state flag are left out.
    /// </summary>
    public void Deconstruct(out Pressure SigmaPm, out Pressure Ep, out double CompressiveConcreteStrain, out PrestressStatedUnder StatedUnder, out PrestressAppliedTo AppliedTo)
    {
        SigmaPm = this.SigmaPm;
        Ep = this.Ep;
        CompressiveConcreteStrain = this.CompressiveConcreteStrain;
        StatedUnder = this.StatedUnder;
        AppliedTo = this.AppliedTo;
    }
}
