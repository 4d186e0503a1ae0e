/*
 * Builds the popup contents for the durability results: required cover, maximum crack width, crack
 * safety factor, maximum water-cement ratio and minimum concrete grade. Every popup takes its
 * headings, titles and references from DurabilityCopy. Derived values are expanded through
 * PopupBuilder.DerivationSteps. Table values and manual overrides become a single step holding a
 * NamedExpr over a Const. Manual overrides replace the real inputs with one Mode input.
 * PcKlinkerCopy maps the clinker enum to its two wordings and throws for any other value.
 */
using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.UI.Models;
using UnitsNet;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Durability;

/// <summary>
/// The durability catalog this module turns into popup compositions.
/// </summary>
internal static class DurabilityPopupBuilder
{
    // Required cover, §4.4.1.1.
    public static PopupContent BuildCover(
        CoverAdequacyResult result, (string Xd, bool IsStructural, LifeClass Life, PCKlinker Pc, double Wc, StructuralClass Structural, bool PcApplies) ctx)
    {
        // The inputs depend on the mode. Structural mode lists only the exposure and structural
        // class. Otherwise the popup lists the life class, the PC-klinker condition when it
        // applies, and the w/c ratio.
        var builder = ImmutableArray.CreateBuilder<InputParameter>();
        builder.Add(new InputParameter(DurabilityCopy.ExposureClassInput, ctx.Xd));
        // The structural branch ignores ctx.Life, ctx.Pc and ctx.Wc, so their values do not matter
        // in that mode.
        if (ctx.IsStructural) builder.Add(new InputParameter(DurabilityCopy.StructuralClassInput, ctx.Structural.ToString())); else
        {
            builder.Add(new InputParameter(DurabilityCopy.LifeClassInput, ctx.Life.ToString()));
            // The clinker condition is listed only when PcApplies is set. Listing it sends ctx.Pc
            // through PcKlinkerCopy.Of, which throws for a value outside its two members.
            if (ctx.PcApplies) builder.Add(new InputParameter(DurabilityCopy.PcKlinkerInput, FormatPcKlinker(ctx.Pc)));
            // The invariant culture keeps the ratio's decimal separator the same whatever the
            // user's locale.
            builder.Add(new InputParameter(DurabilityCopy.MaxWaterCementRatioInput, DisplayFormat.AsCoefficient(ctx.Wc, CultureInfo.InvariantCulture)));
        }

        // The derivation of the required cover, its first step opening a section.
        var steps = PopupBuilder.DerivationSteps(result.C_nom_required.Expr)
            .Select((step, i) => i == 0 ? step with { IsFirstSection = true } : step)
            .ToImmutableArray();
        // The note slot is left empty here. The not-applicable and decompression popups put their
        // explanation in that slot instead of steps. The symbol comes from the result's named
        // expression.
        return new PopupContent(DurabilityCopy.NominalCoverTitle, result.C_nom_required.Symbol, DurabilityCopy.NominalCoverReference, "", builder.ToImmutable(), steps);
    }

    /// <summary>
    /// With MandatoryDecimals 0 the override is shown in whole millimetres. The popup has one step and
    /// no derivation.
    /// </summary>
    public static PopupContent BuildManualCover(double manualValueMm) =>
        new(DurabilityCopy.NominalCoverManualTitle, @"c_{\mathrm{nom}}", DurabilityCopy.NominalCoverReference, "",
            ImmutableArray.Create(new InputParameter(DurabilityCopy.ModeInput, DurabilityCopy.ManualOverrideMode)),
            ImmutableArray.Create(new CalculationStep(DurabilityCopy.ManualOverrideStep, new NamedExpr(@"c_{\mathrm{nom}}", new Const(manualValueMm), "mm", MandatoryDecimals: 0).ToDerivation())));

    // Maximum crack width, §7.3.1.
    public static PopupContent BuildCrackWidth(
        (AllowableCrackWidth Width, string Xd, bool IsStructural, LifeClass Life, CorrosionSensitivity Corrosion, string CrackWidthReference) x)
    {
        // Crack-width inputs follow the same rule as the cover popup. Life class and corrosion
        // sensitivity appear only outside structural mode.
        var builder = ImmutableArray.CreateBuilder<InputParameter>();
        builder.Add(new InputParameter(DurabilityCopy.ExposureClassInput, x.Xd));
        if (!x.IsStructural)
        {
            builder.Add(new InputParameter(DurabilityCopy.LifeClassInput, x.Life.ToString()));
            builder.Add(new InputParameter(DurabilityCopy.CorrosionSensitivityInput, x.Corrosion.ToString()));
        }

        // Match picks one of three arms. A stated width becomes a single table step with no
        // premise. A scaled width is derived from its expression, and its first step opens a
        // section. The third arm also shows a table width, but with its Reason as the premise.
        var steps = x.Width.Match(
            stated => TableCrackWidthSteps(stated.Width, x.CrackWidthReference, null),
            scaled => PopupBuilder.DerivationSteps(scaled.ToExpr())
                .Select((step, i) => i == 0 ? step with { IsFirstSection = true } : step)
                .ToImmutableArray(),
            unit => TableCrackWidthSteps(unit.TableWidth, x.CrackWidthReference, unit.Reason));
        // The popup keeps the fixed crack-width reference, while the table steps are titled with
        // the caller's CrackWidthReference.
        return new PopupContent(DurabilityCopy.CrackWidthTitle, @"w_{\mathrm{max}}", DurabilityCopy.CrackWidthReference, "", builder.ToImmutable(), steps);
    }

    /// <summary>
    /// The single step reading the width from the table — shared by the stated arm and the
    /// arm that carries a premise. The step is titled with the given reference, and the
    /// premise, when present, is shown with it.
    /// </summary>
    private static ImmutableArray<CalculationStep> TableCrackWidthSteps(Length width, string crackWidthReference, string? premise)
    {
        // The width is converted to millimetres and shown with two fixed decimals, so 0.3 mm reads
        // as 0.30.
        var tableWidth = new NamedExpr(@"w_{\mathrm{max}}", new Const(width.Millimeters), Unit: "mm", MandatoryDecimals: 2);
        // The premise may be null, which is the case for the stated arm.
        return [new CalculationStep(crackWidthReference, tableWidth.ToDerivation(), premise)];
    }

    /// <summary>
    /// The popup has no inputs and no steps. The explanation from CrackControlCopy fills the note
    /// slot.
    /// </summary>
    public static PopupContent BuildCrackWidthNotApplicable(string exposureClassCode) =>
        new(DurabilityCopy.CrackWidthTitle, @"w_{\mathrm{max}}", DurabilityCopy.CrackWidthReference,
            ZalroNo.Section.DesignCodes.Checks.Copy.CrackControlCopy.NoPublishedCrackWidth(exposureClassCode),
            ImmutableArray<InputParameter>.Empty,
            ImmutableArray<CalculationStep>.Empty);

    /// <summary>
    /// Only the exposure class is listed. DurabilityCopy's citation lookup throws
    /// ArgumentOutOfRangeException for any requirement other than the Table 7.1N and Norwegian
    /// annex kinds.
    /// </summary>
    public static PopupContent BuildCrackWidthDecompressionGoverns(
        DecompressionRequirement requirement, string exposureClassCode) =>
        new(DurabilityCopy.CrackWidthTitle, @"w_{\mathrm{max}}", DurabilityCopy.CrackWidthReference,
            DurabilityCopy.CrackWidthDecompressionGoverns(requirement, exposureClassCode),
            ImmutableArray.Create(new InputParameter(DurabilityCopy.ExposureClassInput, exposureClassCode)),
            ImmutableArray<CalculationStep>.Empty);

    // EKS 12 §4 — the crack safety factor ζ.
    public static PopupContent BuildZeta((double Zeta, string Xd, LifeClass Life, string Reference) x) =>
        new(DurabilityCopy.ZetaTitle, @"\zeta", DurabilityCopy.ZetaReference, "",
            ImmutableArray.Create(new InputParameter(DurabilityCopy.ExposureClassInput, x.Xd), new InputParameter(DurabilityCopy.LifeClassInput, x.Life.ToString())),
            ImmutableArray.Create(new CalculationStep(x.Reference, new NamedExpr(@"\zeta", new Const(x.Zeta), MandatoryDecimals: 1).ToDerivation())));

    /// <summary>
    /// Same symbol and one-decimal display as BuildZeta, but under the manual title, with a Mode
    /// input in place of exposure and life class.
    /// </summary>
    public static PopupContent BuildManualZeta(double manualValue) =>
        new(DurabilityCopy.ZetaManualTitle, @"\zeta", DurabilityCopy.ZetaReference, "",
            ImmutableArray.Create(new InputParameter(DurabilityCopy.ModeInput, DurabilityCopy.ManualOverrideMode)),
            ImmutableArray.Create(new CalculationStep(DurabilityCopy.ManualOverrideStep, new NamedExpr(@"\zeta", new Const(manualValue), MandatoryDecimals: 1).ToDerivation())));

    // Max water-cement ratio.
    public static PopupContent BuildMaxVctEkv((double Wc, string Xd, string Reference) x) =>
        new(DurabilityCopy.MaxVctEkvTitle, @"vct_{\mathrm{ekv,max}}", x.Reference, "",
            ImmutableArray.Create(new InputParameter(DurabilityCopy.ExposureClassInput, x.Xd)),
            ImmutableArray.Create(new CalculationStep(x.Reference, new NamedExpr(@"vct_{\mathrm{ekv,max}}", new Const(x.Wc), MandatoryDecimals: 2).ToDerivation())));

    /// <summary>
    /// The minimum concrete grade, with its result step headed "Result (required)" when the
    /// grade is required and "Result (recommended)" otherwise.
    /// </summary>
    public static PopupContent BuildGrade((string Grade, bool IsRequired, string Xd, string Reference, string GradeReferenceSuffix) x) =>
        new(DurabilityCopy.GradeTitle, "", x.Reference, x.GradeReferenceSuffix,
            ImmutableArray.Create(new InputParameter(DurabilityCopy.ExposureClassInput, x.Xd)),
            ImmutableArray.Create(new CalculationStep(DurabilityCopy.GradeResultStep(x.IsRequired), $@"\mathrm{{{x.Grade}}}")));

    /// <summary>
    /// Delegates to the public PcKlinkerCopy so that other code can use the same wording.
    /// </summary>
    private static string FormatPcKlinker(PCKlinker pc) => PcKlinkerCopy.Of(pc);
}

/// <summary>
/// The two clinker-condition wordings, chosen by an exhaustive switch.
/// </summary>
public static class PcKlinkerCopy
{
    /// <summary>
    /// U+202F is a narrow no-break space, which keeps the number and the percent sign together on
    /// one line.
    /// </summary>
    public const string AtLeast80 = "≥ 80\u202F%";
    public const string LessThan80 = "< 80\u202F%";

    /// <summary>
    /// Any value outside the two named members, such as an integer cast to the enum, throws instead
    /// of falling back to a default wording.
    /// </summary>
    public static string Of(PCKlinker pc) => pc switch
    {
        PCKlinker.AtLeast80 => AtLeast80,
        PCKlinker.LessThan80 => LessThan80,
        _ => throw new ArgumentOutOfRangeException(nameof(pc)),
    };
}
