using ZalroNo.DesignCodes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.PureAxialCapacityCopy;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>The worked calculation of a section's ultimate axial strength, read off a
/// <see cref="PureAxialResistance"/> state: the leaf its symbolic tree ends at, and the prose the
/// report sets under it.</summary>
/// <param name="N_Rd">The ultimate axial strength as a labelled leaf: a sum of areas times design
/// strengths when the fully plastic state lists them, or the numerical value otherwise.</param>
/// <param name="DetailNote">The reasoning beside the leaf, naming the state that was taken and, when
/// a moment accompanies the force, that moment.</param>
/// <param name="NumericalCapacityReason">The disclosure of why the resistance was found numerically,
/// or null when it is written as a closed-form sum.</param>
public sealed record PureAxialCapacityProjection(
    CalcValue<Force> N_Rd,
    string DetailNote,
    string? NumericalCapacityReason = null)
{
    /// <summary>The moment magnitude, in kN·m, at or below which an axially loaded state is called
    /// concentric, so the report says so instead of naming an eccentricity of zero millimetres.</summary>
    /// <remarks>The numerical state's own residual is near zero on a doubly symmetric section but
    /// not exactly.</remarks>
    private const double ConcentricMomentToleranceKnm = 0.001;

    /// <summary>Writes the resistance out as its reported leaf and note.</summary>
    public static PureAxialCapacityProjection For(PureAxialResistance resistance, PerMetreUnits units)
    {
        // Any PureAxialResistance subtype not listed below reaches the default arm and throws at
        // run time, so a new state needs its own case here.
        switch (resistance)
        {
            case PureAxialResistance.AtZeroMoment atZeroMoment:
                return new PureAxialCapacityProjection(
                    NumericalLeaf(atZeroMoment.N_Rd, units,
                        provenance: "Taken at the strain state that carries the largest axial force with no moment about the elastic centroid."),
                    ZeroMomentNote(atZeroMoment, units),
                    NumericalCapacityReason: "Axial resistance was calculated numerically, by searching the strain states that carry no moment about the elastic centroid.");

            // The numerical-method disclosure is dropped only when Terms is present. A closed-form
            // sum is then written in its place.
            case PureAxialResistance.AtFullyPlasticLimit { FullyPlastic: var fullyPlastic }:
                return new PureAxialCapacityProjection(
                    FullyPlasticLeaf(fullyPlastic, units),
                    FullyPlasticNote(fullyPlastic, units),
                    NumericalCapacityReason: fullyPlastic.Terms is null
                        ? "Axial resistance was found by integrating the section's own stress state, because its fibres do not all sit at a single design strength that an area times strength sum could use."
                        : null);

            default:
                throw new System.Runtime.CompilerServices.SwitchExpressionException(resistance);
        }
    }

    private static CalcValue<Force> NumericalLeaf(Force n_Rd, PerMetreUnits units, string provenance) =>
        new(new NamedExpr(@"N_{\mathrm{Rd}}", new Const(n_Rd.Kilonewtons), units.ForceLabel) { Explanation = provenance },
            ForceUnit.Kilonewton);

    private static CalcValue<Force> FullyPlasticLeaf(FullyPlasticAxialResistance fullyPlastic, PerMetreUnits units)
    {
        var terms = fullyPlastic.Terms;
        // A null or empty term list falls back to the numerical leaf, so the loop below always
        // runs at least once and sum is never null after it.
        if (terms is null || terms.Count == 0)
            return NumericalLeaf(fullyPlastic.N_Rd, units, provenance: "Taken at the fully plastic state.");

        Expr? sum = null;
        foreach (var term in terms)
        {
            Expr forceOfThisMaterial = (Expr.Var(AreaSymbol(term.Material), term.Area.SquareMillimeters, units.AreaLabel)
                with { Label = AreaLabel(term.Material) })
                * StrengthLeaf(term.Material, term.DesignStrength);
            // Terms are chained left to right, so the report lists them in the order Terms holds.
            sum = sum is null ? forceOfThisMaterial : sum + forceOfThisMaterial;
        }

        // Area and strength leaves are built from the stored values, and negating the whole sum
        // when N_Rd is negative makes the written expression carry the sign of N_Rd.
        bool reversedMoment = fullyPlastic.N_Rd.Newtons < 0;

        return Expr.Step("N_Rd", reversedMoment ? -sum! : sum!,
            "Axial resistance at the fully plastic state", units.Force).AsCalcValue<Force>();
    }

    /// <summary>
    /// This switch has no discard arm, so an AxialPlateauMaterial value not listed throws
    /// SwitchExpressionException. The same holds for the two switches below.
    /// </summary>
    private static string AreaSymbol(AxialPlateauMaterial material) => material switch
    {
        AxialPlateauMaterial.Concrete => @"A_c",
        AxialPlateauMaterial.Reinforcement => @"A_s",
    };

    private static string AreaLabel(AxialPlateauMaterial material) => material switch
    {
        AxialPlateauMaterial.Concrete => "concrete area",
        AxialPlateauMaterial.Reinforcement => "reinforcement area",
    };

    private static Var StrengthLeaf(AxialPlateauMaterial material, Pressure designStrength) => material switch
    {
        AxialPlateauMaterial.Concrete => MaterialExprs.FcdLeaf(designStrength),
        AxialPlateauMaterial.Reinforcement => MaterialExprs.FydLeaf(designStrength),
    };

    private static string ZeroMomentNote(PureAxialResistance.AtZeroMoment arm, PerMetreUnits units)
    {
        string note = "Axial resistance is the largest force this section carries with no moment about its elastic " +
                      "centroid, which is the axis applied moments are referred to.";
        var fullyPlastic = arm.FullyPlastic;
        // The tolerance test uses the fully plastic state's moments, since the note compares this
        // state against that one.
        double accompanyingMoment = Resultant(fullyPlastic.AccompanyingMx, fullyPlastic.AccompanyingMy);
        if (accompanyingMoment <= ConcentricMomentToleranceKnm)
            return note;

        // This is the share by which the zero-moment force falls short of the fully plastic force.
        // For example, 1800 kN against 2000 kN gives 1 − 0.9 = 0.1, or 10 %.
        double accompaniedFraction = 1 - (System.Math.Abs(arm.N_Rd.Kilonewtons)
            / System.Math.Abs(fullyPlastic.N_Rd.Kilonewtons));

        note += BelowFullyPlastic(Percent(accompaniedFraction), Force(fullyPlastic.N_Rd, units),
            Moment(accompanyingMoment, units));
        // The minor-axis clause reads the zero-moment state's own My, not the fully plastic one.
        return note + OutOfPlaneClause(arm.AccompanyingMy, units);
    }

    private static string FullyPlasticNote(FullyPlasticAxialResistance fullyPlastic, PerMetreUnits units)
    {
        string note = fullyPlastic.Terms is not null && fullyPlastic.Terms.Count > 0
            ? "Axial resistance is the force carried with every fibre at its design strength."
            : "Axial resistance is the force carried when every fibre has reached its limiting strain.";

        double accompanyingMoment = Resultant(fullyPlastic.AccompanyingMx, fullyPlastic.AccompanyingMy);
        if (accompanyingMoment <= ConcentricMomentToleranceKnm)
        {
            return note + " The reinforcement is symmetric about the section's elastic centroid, so this state " +
                   "carries no moment about it and the force is concentric.";
        }

        // The eccentricity is the accompanying moment over the axial force, in millimetres.
        double eccentricity_mm = 1000 * accompanyingMoment / System.Math.Abs(fullyPlastic.N_Rd.Kilonewtons);
        // Because the force's magnitude is used, the eccentricity is never negative. For example,
        // 30 kN·m over 1500 kN gives 0.02 m, or 20 mm.
        return note + EccentricFullyPlastic(Moment(accompanyingMoment, units), Millimetres(eccentricity_mm));
    }

    /// <summary>Worded only when the section is bent about its minor axis too.</summary>
    private static string OutOfPlaneClause(Torque outOfPlane, PerMetreUnits units)
    {
        double minorReached = System.Math.Abs(outOfPlane.KilonewtonMeters);
        // This uses the same threshold as the concentric test, so a minor-axis moment the
        // tolerance swallows adds no clause.
        if (minorReached <= ConcentricMomentToleranceKnm)
            return string.Empty;

        return PureAxialCapacityCopy.OutOfPlaneClause(Moment(minorReached, units));
    }

    /// <summary>
    /// Only the vector magnitude is kept, and signs are lost. For example, Mx = 3 and My = 4 give 5
    /// kN·m.
    /// </summary>
    private static double Resultant(Torque mx, Torque my) =>
        System.Math.Sqrt(
            mx.KilonewtonMeters * mx.KilonewtonMeters + my.KilonewtonMeters * my.KilonewtonMeters);

    private static string Force(Force force, PerMetreUnits units) => DisclosureNumbers.WholeForce(force, units);
    private static string Moment(double knm, PerMetreUnits units) => DisclosureNumbers.WholeMoment(knm, units);

    private static string Percent(double fraction) => DisclosureNumbers.Percent(fraction);
    private static string Millimetres(double mm) => DisclosureNumbers.WholeMillimetres(mm);
}
