using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>
/// Canonical stress-field rules — the concrete <see cref="StressFieldRule"/> values the analysers
/// sweep. Adding a new stress scheme means adding another factory here, applied through
/// <see cref="StressFieldAssembler"/>.
/// </summary>
public static class StressFieldRules
{
    /// <summary>
    /// Bare linear elasticity: stress = <c>-ElasticModulus × strain</c> for concrete and mild steel.
    /// </summary>
    public static StressFieldRule LinearElastic(StrainField strainField) =>
        (location, material) => material switch
        {
            // A strand on this bare elastic rule would never carry the effective-prestress
            // compatibility offset, so it is rejected instead.
            SteelStrand => throw new InvalidOperationException(
                "A SteelStrand cannot be priced by the bare linear-elastic rule; strand stresses are only valid under PrestressedSection's prestress-adjusted loads."),
            Concrete or Steel => (-(material.ElasticModulus.Pascals * strainField(location.X.Meters, location.Y.Meters))).Pascals(),
            _ => throw new InvalidOperationException($"Unsupported material '{material.GetType().Name}' in the elastic stress-field rule.")
        };

    /// <summary>
    /// Prestressed linear elasticity: strands additionally carry the effective-prestress offset in
    /// their strain — see <see cref="LumpedForceIntegrator.EffectivePrestressStrainOffset"/> — while
    /// mild steel and concrete use <c>-E·strain</c>.
    /// </summary>
    public static StressFieldRule LinearElasticWithPrestress(StrainField strainField, StrainField decompressionStrain) =>
        (location, material) => material switch
        {
            SteelStrand strand => (-(strand.ElasticModulus.Pascals * (
                strainField(location.X.Meters, location.Y.Meters) +
                LumpedForceIntegrator.EffectivePrestressStrainOffset(
                    strand,
                    decompressionStrain(location.X.Meters, location.Y.Meters))))).Pascals(),
            Steel or Concrete => (-(material.ElasticModulus.Pascals * strainField(location.X.Meters, location.Y.Meters))).Pascals(),
            _ => throw new InvalidOperationException($"Unsupported material '{material.GetType().Name}' in the prestressed stress-field rule.")
        };

    /// <summary>
    /// Elastic increment: <c>-E·strain</c> for concrete and steel, applied to a relative strain field.
    /// </summary>
    public static StressFieldRule ElasticIncrement(StrainField strainField) =>
        (location, material) => material switch
        {
            Concrete or Steel => (-(material.ElasticModulus.Pascals * strainField(location.X.Meters, location.Y.Meters))).Pascals(),
            _ => throw new InvalidOperationException($"Unsupported material '{material.GetType().Name}' in the elastic increment rule.")
        };

    /// <summary>
    /// Converts a concrete stress back to strain by dividing by the concrete's elastic modulus.
    /// </summary>
    public static double ConcreteStrainOf(Pressure stress, Concrete concrete) =>
        stress.Pascals / concrete.ElasticModulus.Pascals;

    /// <summary>
    /// Ultimate stress of lumped mild steel from its own stress-strain profile: <c>-Profile.GetStress(ε)</c>.
    /// Strands are rejected here; bonded strands are integrated in <see cref="UltimateSectionActions"/>.
    /// </summary>
    public static StressFieldRule Ultimate(StrainField strainField) =>
        (location, material) => material switch
        {
            SteelStrand =>
                throw new InvalidOperationException(
                    "Ultimate lumped stress does not handle strands; bonded strands are integrated in UltimateSectionActions."),
            Steel steel => -steel.StressStrainProfile.GetStress(strainField(location.X.Meters, location.Y.Meters)),
            _ => throw new InvalidOperationException($"Unsupported material '{material.GetType().Name}' in the ultimate stress-field rule.")
        };

    /// <summary>
    /// Ultimate lumped stress with the effective-prestress strain offset added to the strand strain,
    /// while mild steel keeps the raw strain.
    /// </summary>
    public static StressFieldRule UltimateWithPrestress(StrainField strainField, StrainField decompressionStrain) =>
        (location, material) => material switch
        {
            SteelStrand strand => -strand.StressStrainProfile.GetStress(
                strainField(location.X.Meters, location.Y.Meters) +
                LumpedForceIntegrator.EffectivePrestressStrainOffset(
                    strand,
                    decompressionStrain(location.X.Meters, location.Y.Meters))),
            Steel steel => -steel.StressStrainProfile.GetStress(strainField(location.X.Meters, location.Y.Meters)),
            _ => throw new InvalidOperationException($"Unsupported material '{material.GetType().Name}' in the ultimate stress-field rule.")
        };
}
