using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The stress a differential-shrinkage release leaves in the section, banked
/// as σ_c,Δcs. Every value is captured as the expression that generates it,
/// so each stress can show its own working.
/// </summary>
public sealed class DifferentialShrinkageRelease : IDifferentialShrinkageStress
{
    /// <summary>
    /// The variant of each concrete decides whether its free shrinkage is taken off the release
    /// strain; see ConcreteAt.
    /// </summary>
    private readonly AgeAdjustedConcrete _slab;
    private readonly AgeAdjustedConcrete _topping;
    /// <summary>
    /// Called afresh for every stress request, so each stress carries its own strain expression for
    /// that point.
    /// </summary>
    private readonly Func<Point, Expr> _strainAt;

    /// <param name="slab">The slab concrete, with the modulus it is read at.</param>
    /// <param name="topping">The topping concrete, with the modulus it is read at.</param>
    /// <param name="strainAt">The release strain evaluated at one point.</param>
    internal DifferentialShrinkageRelease(
        AgeAdjustedConcrete slab,
        AgeAdjustedConcrete topping,
        Func<Point, Expr> strainAt
    )
    {
        _slab = slab;
        _topping = topping;
        _strainAt = strainAt;
    }

    /// <inheritdoc />
    public CalcValue<Pressure> SlabConcreteAt(Point location) =>
        ConcreteAt(
            location,
            _slab,
            "Stress from differential shrinkage in the slab concrete"
        );

    /// <inheritdoc />
    public CalcValue<Pressure> ToppingConcreteAt(Point location) =>
        ConcreteAt(
            location,
            _topping,
            "Stress from differential shrinkage in the topping concrete"
        );

    /// <inheritdoc />
    /// <remarks>
    /// The slab-concrete stress at the location divided by the slab
    /// concrete's own modulus, so the strain reads through the stress rather
    /// than being recomputed.
    /// </remarks>
    public double SlabConcreteStrainAt(Point location, Pressure elasticModulus) =>
        SlabConcreteAt(location).Value.Pascals / _slab.E.Value.Pascals;

    /// <inheritdoc />
    public CalcValue<Pressure> SteelAt(Point location, IMaterial steel) =>
        steel is SteelStrand
            ? TendonAt(location, steel.ElasticModulus)
            : Stress(
                "\\sigma_{\\mathrm{s},\\Delta\\mathrm{cs}}",
                Expr.Var("E_s", steel.ElasticModulus, UnitsNet.Units.PressureUnit.Gigapascal)
                    with
                {
                    Label = "steel elastic modulus",
                },
                _strainAt(location),
                "Stress from differential shrinkage in the reinforcement"
            );

    /// <inheritdoc />
    public CalcValue<Pressure> TendonAt(Point location, Pressure E_p) =>
        Stress(
            "\\sigma_{\\mathrm{p},\\Delta\\mathrm{cs}}",
            Expr.Var("E_p", E_p, UnitsNet.Units.PressureUnit.Gigapascal) with
            {
                Label = "tendon elastic modulus",
            },
            _strainAt(location),
            "Stress from differential shrinkage in the strand"
        );

    /// <summary>
    /// The concrete stress at one point: the concrete's modulus times the
    /// release strain, net of the concrete's free shrinkage where it shrinks.
    /// </summary>
    private CalcValue<Pressure> ConcreteAt(
        Point location,
        AgeAdjustedConcrete concrete,
        string description
    ) =>
        concrete switch
        {
            AgeAdjustedConcrete.Bonded bonded => Stress(
                "\\sigma_{\\mathrm{c},\\Delta\\mathrm{cs}}",
                bonded.Modulus.Expr,
                _strainAt(location),
                description
            ),
            AgeAdjustedConcrete.Shrinking shrinking => Stress(
                "\\sigma_{\\mathrm{c},\\Delta\\mathrm{cs}}",
                shrinking.Modulus.Expr,
                _strainAt(location) - shrinking.FreeStrain,
                description
            ),
        };

    /// <summary>
    /// The stress is modulus times strain, stepped in megapascals and rounded to 2 decimals. For
    /// example, 30 GPa × 1.0e-4 gives 3.00 MPa.
    /// </summary>
    private static CalcValue<Pressure> Stress(
        SymbolDef symbol,
        Expr modulus,
        Expr strain,
        string description
    ) =>
        Expr.Step(symbol, modulus * strain, description, UnitConversion.Megapascals, mandatoryDecimals: 2)
            .AsCalcValue<Pressure>();
}
