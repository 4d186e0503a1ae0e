using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>The lumped force / tangent integration shared by both moment–curvature backends — the iterative moment–curvature solver and the nominal flexural capacity computation. The depth-from-smallest-compression scan is not part of this class; callers pass the resulting strain field instead.</summary>
public static class LumpedForceIntegrator
{
    /// <summary>Section force resultant: <paramref name="seed"/> plus each lumped bar's <c>σ·A</c> point force and each bonded strand's bond-corrected point force, about the given centroid.</summary>
    /// <param name="seed">Seed — the caller's externally applied load; a caller may also start from zero and add its external forces afterwards.</param>
    /// <param name="strainField">Tension-positive strain at a point (x, y) — e.g. <c>(x,_) =&gt; εbot - (y - bottomY) * k</c> for the fibre model.</param>
    /// <param name="decompressionStrain">Concrete strain at (x, y) at zero strand stress — the decompression kernel: <c>(x,_) =&gt; εbot - (y - bottomY) * kzero</c>.</param>
    public static LumpedForceResult Integrate(
        SectionForces seed,
        IReadOnlyList< RebarGeometry> lumpedReinforcement,
        IReadOnlyList<StrandGeometry> bondedStrands,
        StrainField strainField,
        StrainField decompressionStrain,
        double centroidX_Meters,
        double centroidY_Meters)
    {
        // Accumulating onto the seed puts the external load in the resultant. A zero seed yields
        // the reinforcement-only resultant.
        var forces = seed;
        var maxAbsSteelStrain = 0.0;
        // This stays zero when there are no bars, or when every bar is at zero strain.
        var sigmaSteelMaxStrained = Pressure.Zero;

        for (int i = 0; i < lumpedReinforcement.Count; i++)
        {
            var bar = lumpedReinforcement[i];
            var x = bar.Centroid.X.Meters;
            var y = bar.Centroid.Y.Meters;
            // The strain is evaluated once and reused for both the stress and the peak-strain
            // check, so the two always refer to the same value.
            var strain = strainField(x, y);
            var stress = bar.Material.StressStrainProfile.GetStress(strain);

            forces += SectionForces.FromPointForce(stress * bar.Area, x, y, centroidX_Meters, centroidY_Meters);

            // A strict comparison means the first bar wins a tie in |strain|.
            if (Math.Abs(strain) > maxAbsSteelStrain)
            {
                maxAbsSteelStrain = Math.Abs(strain);
                sigmaSteelMaxStrained = stress;
            }
        }

        for (int i = 0; i < bondedStrands.Count; i++)
        {
            var strand = bondedStrands[i];
            // Strands use the bond-corrected strain rather than the raw field, and they
            // deliberately never enter the peak-strain tracking.
            var stress = BondedStrandStress(strand, strainField, decompressionStrain);

            forces += SectionForces.FromPointForce(
                stress * strand.Area,
                strand.Centroid.X.Meters,
                strand.Centroid.Y.Meters,
                centroidX_Meters,
                centroidY_Meters);
        }

        return new LumpedForceResult(forces, maxAbsSteelStrain, sigmaSteelMaxStrained);
    }

    /// <summary>The tangent output: the sum over lumped bars and bonded strands of each element's <c>A·E_t</c> at the rate supplied by <paramref name="strainPerCurvatureAcrossTheta"/>; strands use the tangent modulus at their bond-corrected strain.</summary>
    /// <param name="strainField">Tension-positive strain at a point (x, y) at which the tangent moduli are evaluated.</param>
    /// <param name="strainPerCurvatureAcrossTheta">Rate of strain with respect to the curvature variable at (x, y).</param>
    public static MomentCurvatureTangent Tangent(
        IReadOnlyList<RebarGeometry> lumpedReinforcement,
        IReadOnlyList<StrandGeometry> bondedStrands,
        StrainField strainField,
        StrainField decompressionStrain,
        StrainField strainPerCurvatureAcrossTheta)
    {
        var tangent = MomentCurvatureTangent.Zero;

        for (int i = 0; i < lumpedReinforcement.Count; i++)
        {
            var bar = lumpedReinforcement[i];
            var x = bar.Centroid.X.Meters;
            var y = bar.Centroid.Y.Meters;
            // Bars take the raw field strain with no prestress offset, the same as in Integrate,
            // so force and tangent agree for bars.
            var et = bar.Material.StressStrainProfile.TangentModulus(strainField(x, y));

            tangent += MomentCurvatureTangent.AtFibre(et.Pascals * bar.Area.SquareMeters, strainPerCurvatureAcrossTheta(x, y));
        }

        for (int i = 0; i < bondedStrands.Count; i++)
        {
            var strand = bondedStrands[i];
            // This is the same strain routine BondedStrandStress uses, so the strand's tangent is
            // taken exactly where its force was evaluated.
            var et = strand.Material.StressStrainProfile.TangentModulus(BondedStrandStrain(strand, strainField, decompressionStrain));

            tangent += MomentCurvatureTangent.AtFibre(
                et.Pascals * strand.Area.SquareMeters,
                strainPerCurvatureAcrossTheta(strand.Centroid.X.Meters, strand.Centroid.Y.Meters));
        }

        return tangent;
    }

    /// <summary>Tension-positive stress in a bonded strand at its bond-corrected strain, evaluated on the same profile as the tangent so stress and tangent modulus cannot drift apart.</summary>
    internal static Pressure BondedStrandStress(StrandGeometry strand, StrainField strainField, StrainField decompressionStrain) =>
        strand.Material.StressStrainProfile.GetStress(BondedStrandStrain(strand, strainField, decompressionStrain));

    /// <summary>The strand's net strain: the constituent field at its centroid plus the bond-corrected prestress offset.</summary>
    private static double BondedStrandStrain(StrandGeometry strand, StrainField strainField, StrainField decompressionStrain)
    {
        var x = strand.Centroid.X.Meters;
        var y = strand.Centroid.Y.Meters;

        // As arithmetic: a field strain of 0.001, GetPrestressStrain of -0.006 and εce of -0.0002
        // give an offset of 0.0062 and a net strain of 0.0072.
        return strainField(x, y) + EffectivePrestressStrainOffset(strand.Material, decompressionStrain(x, y));
    }

    /// <summary>The bond-corrected prestress offset added to the parent field's strain at the strand: <c>-(GetPrestressStrain() + εce)</c>, with <c>εce</c> the caller's decompression-kernel concrete strain at the strand.</summary>
    internal static double EffectivePrestressStrainOffset(SteelStrand strand, double epsilon_ce) =>
        -(strand.GetPrestressStrain() + epsilon_ce);
}
