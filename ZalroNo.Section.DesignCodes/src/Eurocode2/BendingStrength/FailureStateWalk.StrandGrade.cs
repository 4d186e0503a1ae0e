/*
 * Builds, on first read, the symbolic expressions for one strand grade's design stress–strain
 * curve past the design-strength strain. Each property caches what _walker.Own returns for _grade,
 * so later reads reuse the same expression. Inclined joins f_pd, f_pk, γ_s and ε_uk into a
 * straight line, and SigmaUd evaluates that line at EpsilonUd.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet.Units;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ZalroNo.Section.DomainObjects.Expressions.UnitConversion;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    private sealed partial class Walker
    {
        private sealed partial class StrandGrade
        {
            /// <summary>
            /// These fields stay null until their property is first read, after which that property
            /// returns the cached instance.
            /// </summary>
            StepExpr? _sigmaUd;
            StepExpr? _fpd;
            Var? _fp01k;
            Var? _fpk;
            Var? _gammaS;
            Var? _epsilonUk;

            /// <summary>
            /// The suffix supplied by _walker.Own is appended to the symbol, and the with
            /// expression adds the clause reference to the step that Step builds.
            /// </summary>
            public StepExpr SigmaUd => _sigmaUd ??= _walker.Own(_grade, suffix => Step(
                       $"σ_ud{suffix}", Inclined(EpsilonUd), "Strand stress at the strain limit",
                       Megapascals) with
                   {
                       EurocodeRef = "EC2 3.3.6(7)" // inv-disable-line EC2-citation-format
                   });

            private StepExpr Fpd => _fpd ??= _walker.Own(_grade, suffix =>
                MaterialExprs.StrandDesignStrength(Fp01k, GammaS, $"f_pd{suffix}"));

            private Var Fp01k => _fp01k ??= _walker.Own(_grade, suffix =>
                Var("f_p0,1k" + suffix, P.F_p01k, PressureUnit.Megapascal) with { Label = "tendon 0.1\u202F% proof stress" });

            private Var Fpk => _fpk ??= _walker.Own(_grade, suffix =>
                Var("f_pk" + suffix, P.F_pk, PressureUnit.Megapascal) with { Label = "tendon tensile strength" });

            private Var GammaS => _gammaS ??= _walker.Own(_grade, suffix =>
                Var("γ_s" + suffix, P.GammaS) with { Label = "partial factor for prestressing steel" });

            private Var EpsilonUk => _epsilonUk ??= _walker.Own(_grade, suffix =>
                Strain("ε_uk" + suffix, P.EpsilonUk, 1, 1) with { Label = "strain at maximum force" });

            /// <summary>
            /// This is a straight line that gives Fpd at strain EpsilonPd and Fpk/GammaS at
            /// EpsilonUk. For example, with Fpd 1400 and Fpk/GammaS 1600, a strain halfway between
            /// the two gives 1400 + 200 × 0.5 = 1500 MPa.
            /// </summary>
            public Expr Inclined(Expr strain) => Fpd + (Fpk / GammaS - Fpd) *
                (strain - EpsilonPd) / (EpsilonUk - EpsilonPd);
        }
    }
}
