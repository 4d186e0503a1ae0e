namespace ZalroNo.Section.Analysis;

/// <summary>
///     The section's moment–curvature tangent stiffness at a displaced point: the axial
///     force's derivatives with respect to the reference strain and the curvature across
///     theta, plus the moment's derivative with respect to that curvature.
/// </summary>
public readonly record struct MomentCurvatureTangent(
    double AxialPerReferenceStrain,
    double AxialPerCurvatureAcrossTheta,
    double MomentAcrossThetaPerCurvatureAcrossTheta)
{
    /// <summary>
    ///     Determinants below this fraction of the product of the diagonal entries
    ///     are singular relative to its own scale.
    /// </summary>
    private const double SingularPivotShare = 1e-12;

    /// <summary>
    ///     The zero tangent.
    /// </summary>
    public static MomentCurvatureTangent Zero => default;

    /// <summary>
    ///     The tangent contributed by a fibre of axial stiffness <paramref name="axialStiffness_N" />
    ///     whose strain changes by <paramref name="strainPerCurvatureAcrossTheta" /> per unit
    ///     curvature.
    /// </summary>
    public static MomentCurvatureTangent AtFibre(double axialStiffness_N, double strainPerCurvatureAcrossTheta)
        => new(
            axialStiffness_N,
            axialStiffness_N * strainPerCurvatureAcrossTheta,
            axialStiffness_N * strainPerCurvatureAcrossTheta * strainPerCurvatureAcrossTheta);

    /// <summary>
    ///     The entrywise sum — the Jacobian of the total's summands is the sum of theirs.
    /// </summary>
    public static MomentCurvatureTangent operator +(MomentCurvatureTangent a, MomentCurvatureTangent b)
        => new(
            a.AxialPerReferenceStrain + b.AxialPerReferenceStrain,
            a.AxialPerCurvatureAcrossTheta + b.AxialPerCurvatureAcrossTheta,
            a.MomentAcrossThetaPerCurvatureAcrossTheta + b.MomentAcrossThetaPerCurvatureAcrossTheta);

    /// <summary>
    ///     The Newton step <c>(Δe_ref, Δκ)</c> that the tangent says cancels
    ///     <paramref name="axialResidual_N" /> and
    ///     <paramref name="momentAcrossTheta_Nm" /> — the Jacobian's inverse applied
    ///     to the residual. Null when the Jacobian is singular.
    /// </summary>
    public (double DeltaReferenceStrain, double DeltaCurvatureAcrossTheta)? StepThatCancels(
        double axialResidual_N, double momentAcrossTheta_Nm)
    {
        // The Jacobian is symmetric, [[a, b], [b, c]], because the AtFibre entries sum k·s into
        // both off-diagonal slots, so its determinant is a·c − b².
        var determinant = this.AxialPerReferenceStrain * this.MomentAcrossThetaPerCurvatureAcrossTheta -
                          this.AxialPerCurvatureAcrossTheta * this.AxialPerCurvatureAcrossTheta;

        // The threshold scales with a·c, so the test does not depend on units; a determinant at or
        // below it, including any negative one, yields null. Cramer's rule: with a=2, b=1, c=3 the
        // determinant is 5, and residuals (5, 5) give the step (2, 1).
        return determinant > SingularPivotShare * this.AxialPerReferenceStrain *
                             this.MomentAcrossThetaPerCurvatureAcrossTheta
            ? ((this.MomentAcrossThetaPerCurvatureAcrossTheta * axialResidual_N -
                this.AxialPerCurvatureAcrossTheta * momentAcrossTheta_Nm) / determinant,
               (this.AxialPerReferenceStrain * momentAcrossTheta_Nm -
                this.AxialPerCurvatureAcrossTheta * axialResidual_N) / determinant)
            : null;
    }
}
