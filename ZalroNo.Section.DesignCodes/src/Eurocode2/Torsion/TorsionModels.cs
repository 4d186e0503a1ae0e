using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using UnitsNet;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>The result of the torsional capacity check: the cracking torque T_Rd,c, the crushing limit
/// T_Rd,max, the sub-section geometry behind them and how the design torque is shared between
/// the sub-sections.</summary>
public record TorsionCapacityResult(
    CalcValue<Torque> T_Rdc, CalcValue<Torque> T_Rdmax, ImmutableArray<TorsionSubSectionGeometry> SubSections,
    CalcValue<AreaMomentOfInertia> StiffnessSum,
    TorsionSubSectionGeometry T_RdmaxGoverning, TorsionSubSectionGeometry T_RdcGoverning,
    double StrutAngle_deg, Expr CotTheta, bool IsCracked,
    string CalculationNotes, TorsionCrushing Crushing, TorsionReinforcement Reinforcement, TorsionClauses Clauses,
    TorqueDistribution Distribution)
{
    /// <summary>The longitudinal force each sub-section's reinforcement must carry. One entry on a single-cell
    /// section or when one sub-section carries the whole <paramref name="T_Ed"/>; otherwise one entry per
    /// sub-section, each sized for its stiffness share of the torque.</summary>
    public IReadOnlyList<TorsionLongitudinalForce> LongitudinalForces(Expr T_Ed, Expr cotθ)
    {
        // A single cell takes the whole T_Ed with a null Index, whatever Distribution says, so its
        // report labels carry no ",1" suffix.
        if (SubSections.Length == 1)
            return [new TorsionLongitudinalForce(SubSections[0], null,
                Reinforcement.LongitudinalForce(T_Ed, cotθ, SubSections[0], index: null))];

        switch (Distribution)
        {
            case TorqueDistribution.ByStiffness:
                return ByStiffness(T_Ed, cotθ, annotation: null);
            // Same stiffness split as above; the refusal note goes only on the first entry, so the
            // report shows it once.
            case TorqueDistribution.ByStiffnessCageRefused refusal:
                return ByStiffness(T_Ed, cotθ, refusal.Refusal.StiffnessShareAnnotation(Clauses));
            case TorqueDistribution.WholeOn whole:
                // SubSectionIndex is zero-based, while Index and the report labels count from 1.
                int onto = whole.SubSectionIndex;
                // Only the chosen sub-section gets an entry, so this list has one item even on a
                // multi-cell section.
                return new List<TorsionLongitudinalForce> { new TorsionLongitudinalForce(SubSections[onto], onto + 1,
                    Reinforcement.LongitudinalForce(T_Ed, cotθ, SubSections[onto], index: onto + 1)
                        with { Annotation = "Closed links in the other sub-sections are not counted, so this sub-section carries the whole $T_{Ed}$." }) };
            // An unhandled distribution kind throws rather than returning no forces.
            default:
                throw new SwitchExpressionException(Distribution);
        }
    }

    /// <summary>T_Ed·t_i/I_t per sub-section, so a split design's shares sum to T_Ed.</summary>
    private List<TorsionLongitudinalForce> ByStiffness(Expr T_Ed, Expr cotθ, string? annotation) =>
        SubSections.Select((sub, i) => new TorsionLongitudinalForce(sub, i + 1,
            Reinforcement.LongitudinalForce(EC2TorsionCalculator.SubSectionTorque(T_Ed, sub, StiffnessSum, i + 1, Clauses) with { Annotation = i == 0 ? annotation : null },
                cotθ, sub, index: i + 1))).ToList();

    /// <summary>
    /// Lists J_t, t_ef and A_k for each sub-section in order, then T_Rd,c and T_Rd,max once.
    /// </summary>
    public CalculationReport ToCalculationReport()
    {
        var report = CalculationReport.Empty;

        for (int i = 0; i < SubSections.Length; i++)
        {
            var sub = SubSections[i];
            // Numbers from 1 to match Index, e.g. i = 0 gives ",1"; empty on a single cell to
            // match its null Index.
            var suffix = SubSections.Length == 1 ? "" : $",{i + 1}";
            report = report
                .WithStep(Label("J", "t", suffix), sub.J_t.Expr)
                .WithStep(Label("t", "ef", suffix), sub.t_ef.Expr)
                .WithStep(Label("A", "k", suffix), sub.A_k.Expr);
        }

        return report
            .WithStep((SymbolDef)"T_{Rd,c}", T_Rdc.Expr)
            .WithStep((SymbolDef)"T_{Rd,max}", T_Rdmax.Expr);
    }

    // Appends the sub-section suffix to the subscript, e.g. "ef" with ",2" gives "t_{ef,2}".
    private static SymbolDef Label(string baseSymbol, string subscript, string suffix) =>
        SymbolDef.Simple(baseSymbol, subscript + suffix);
}

/// <summary>The longitudinal force for one sub-section, an entry of
/// <see cref="TorsionCapacityResult.LongitudinalForces"/>. <see cref="Index"/> is null on a single-cell
/// section. A record, so the entries compare by value.</summary>
public sealed record TorsionLongitudinalForce(
    TorsionSubSectionGeometry SubSection, int? Index, StepExpr Force);
