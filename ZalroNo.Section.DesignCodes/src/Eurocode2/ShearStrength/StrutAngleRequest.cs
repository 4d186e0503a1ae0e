/*
 * Turns a caller's strut-angle choice into a cot θ expression for the 2023 checks. From reduces an
 * optional stated value and a flag to one of three requests, and MinimalInclination.CotTheta turns
 * that request into a bound between 1.0 and 2.5. It then derives a limit from axial tension and
 * the links' ductility class, returning the bound as given when it respects that limit and a
 * clamped step tagged with the caller's clause otherwise.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
using static ShearDemands;

public abstract record StrutAngleRange
{
    static readonly SymbolDef MinimumSymbol = @"\cot\theta_{\mathrm{min}}";

    static readonly SymbolDef ClassBOrCSymbol = @"\cot\theta_{\mathrm{min,B/C}}";

    StrutAngleRange()
    {
    }

    public sealed record NationalAnnexLimits : StrutAngleRange
    {
        public static NationalAnnexLimits Instance { get; } = new();
    }

    public sealed record MinimalInclination : StrutAngleRange
    {
        public const double Steepest = 1.0;

        public const double FlattestWithoutAxialForce = 2.5;

        public const double TensionReduction = 0.1;

        public const string Clause = "EC2 8.2.3(4)";

        public const double ClassAReduction = 0.8;

        public static MinimalInclination Instance { get; } = new();

        /// <summary>
        /// Class A gets 2.0, which equals ClassAReduction × 2.5; any other class gets 2.5.
        /// </summary>
        public static double FlattestWithoutAxialForceFor(DuctilityClass links) =>
            IsClassA(links) ? 2.0 : FlattestWithoutAxialForce;

        internal Expr CotTheta(StrutAngleRequest request, StrutAngleActions actions, DuctilityClass links, string boundClause)
        {
            // A stated value is range-checked here, since From does not validate it.
            var bound = request switch
            {
                StrutAngleRequest.Stated stated => WithinTheRange(stated.CotTheta),
                StrutAngleRequest.Flattest => FlattestWithoutAxialForce,
                StrutAngleRequest.Steepest => Steepest,
            };
            var classA = IsClassA(links);
            // Only a positive force that Carries accepts counts as tension; compression, zero or
            // no force leave this null. Class A names it with the B/C symbol because
            // ForClassALinks scales it.
            var classBOrC = actions.AxialForce is { } axialForce && Carries(axialForce) && axialForce > Force.Zero
                ? UnderAxialTension(axialForce, actions.ShearForce, classA ? ClassBOrCSymbol : MinimumSymbol)
                : null;
            // Class A links always get a requirement; other classes only under tension.
            var requirement = classA ? ForClassALinks(classBOrC) : classBOrC;
            // Example: class B, N_Ed = 100 kN, V_Ed = 200 kN give 2.5 − 0.1 × 100/200 = 2.45; a
            // Flattest request (2.5) exceeds it and is clamped, carrying boundClause for
            // StrutAngleCap.ClauseThatCapped. A stated 2.0 is returned as given.
            return requirement is null || bound <= requirement.Evaluate()
                ? StrutInclination.Given(
                    request,
                    bound,
                    "The flattest strut angle 8.2.3(4) allows without axial force.",
                    "The steepest strut angle 8.2.3(4) allows.")
                : Step(
                        @"\cot\theta",
                        Clamp(
                            StrutInclination.Requested(
                                request,
                                bound,
                                classA
                                    ? "The flattest strut angle 8.2.3(4) allows class B or C links without axial force."
                                    : "The flattest strut angle 8.2.3(4) allows without axial force."),
                            null,
                            requirement),
                        classBOrC is null ? "Strut inclination for class A links" : "Strut inclination under axial tension") with
                    { EurocodeRef = boundClause };
        }

        static bool IsClassA(DuctilityClass links) => links switch
        {
            DuctilityClass.A => true,
            _ => false,
        };

        /// <summary>
        /// Without tension this is 0.8 × 2.5 = 2.0, already above 1.0, so the floor applies only to
        /// the scaled tension value: a B/C value of 1.0 gives max(0.8, 1.0) = 1.0.
        /// </summary>
        static StepExpr ForClassALinks(StepExpr? classBOrCUnderTension)
        {
            Expr under = (Expr?)classBOrCUnderTension ?? new Var(ClassBOrCSymbol, FlattestWithoutAxialForce)
            {
                Label = "flattest strut for B/C links",
                Explanation = "The flattest strut angle 8.2.3(4) allows class B or C links without axial force.",
            };
            Expr multiplied = ClassAReduction * under;
            return Step(
                    MinimumSymbol,
                    classBOrCUnderTension is null ? multiplied : Max(multiplied, 1.0),
                    "Flattest strut angle for class A links") with
                { EurocodeRef = Clause };
        }

        /// <summary>
        /// The absolute shear value makes the sign of V_Ed irrelevant: N_Ed = 300 kN, V_Ed = −100
        /// kN give 2.2, while N_Ed = 2000 kN gives 0.5, raised to 1.0.
        /// </summary>
        static StepExpr UnderAxialTension(Force N_Ed, Force? V_Ed, SymbolDef symbol) => V_Ed is { } shearDemand && Carries(shearDemand)
            ? Step(
                    symbol,
                    Max((Expr)FlattestWithoutAxialForce - TensionReduction * (Expr.Var("N_Ed", N_Ed, ForceUnit.Kilonewton) with { Label = "design axial force" }) / (Expr.Var(
                        "V_Ed",
                        Force.FromKilonewtons(System.Math.Abs(shearDemand.Kilonewtons)),
                        ForceUnit.Kilonewton) with { Label = "design shear force" }), 1.0),
                    "Flattest strut angle under axial tension") with
                { EurocodeRef = Clause }
            : Step(symbol, new Const(1.0), "Flattest strut angle under axial tension") with
            {
                EurocodeRef = Clause,
                Annotation = "With no shear force $N_{Ed}/|V_{Ed}|$ is unbounded, so $\\cot\\theta_{min}$ takes its floor of 1.0.",
            };

        /// <summary>
        /// Both ends are inclusive; NaN fails the pattern and throws too.
        /// </summary>
        static double WithinTheRange(double cotTheta)
        {
            if (cotTheta is not (>= Steepest and <= FlattestWithoutAxialForce))
            {
                throw new System.ArgumentException(
                    $"cot θ = {cotTheta} lies outside the EC2:2023 8.2.3(4) range: " +
                    $"must be between {Steepest} and {FlattestWithoutAxialForce}");
            }

            return cotTheta;
        }
    }
}

/// <summary>
/// The private constructor closes the hierarchy to the three nested requests the CotTheta switch
/// handles.
/// </summary>
internal abstract record StrutAngleRequest
{
    StrutAngleRequest()
    {
    }

    internal sealed record Stated(double CotTheta) : StrutAngleRequest;

    internal sealed record Flattest : StrutAngleRequest
    {
    }

    internal sealed record Steepest : StrutAngleRequest
    {
    }

    /// <summary>
    /// A stated value wins over the flag: From(1.8, true) gives Stated(1.8), From(null, true)
    /// Flattest, From(null, false) Steepest.
    /// </summary>
    internal static StrutAngleRequest From(double? stated, bool optimizeForMinimumReinforcement) =>
        stated switch
        {
            { } cot => new Stated(cot),
            _ when optimizeForMinimumReinforcement => new Flattest(),
            _ => new Steepest(),
        };
}
