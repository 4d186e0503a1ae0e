using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// How stiff the concrete is for a given rebar-stress calculation — the EC2 §7.4 closed form's
/// <c>α_e = E_s/E_c</c> input, and the stiffness the §7.3.4 crack-width strain takes.
/// Stiffer concrete means a smaller <c>α_e</c> and less rebar stress at the same moment.
/// </summary>
public abstract record ConcreteStiffness
{
    /// <summary>
    /// A private constructor means only the nested records can derive from this type, so the cases
    /// are limited to AtLoading and LongTerm.
    /// </summary>
    private ConcreteStiffness()
    {
    }

    /// <summary>
    /// Cracking is judged against the loads as they arrive on an already-built section. The
    /// concrete has had no time to creep under them, so the short-term modulus applies.
    /// </summary>
    public sealed record AtLoading : ConcreteStiffness;

    /// <summary>
    /// Cracking under a load the concrete has been sustaining. The modulus is reduced by the
    /// creep coefficient <c>φ</c> (EC2 Eq. 7.20). <see cref="Phi"/> stays symbolic so the
    /// wording keeps the creep coefficient's expression. Reaching for this case says the load
    /// will be there for the long term.
    /// </summary>
    public sealed record LongTerm : ConcreteStiffness
    {
        /// <summary>
        /// <c>E_c,eff</c> — EC2 Eq. 7.20.
        /// </summary>
        public CalcValue<Pressure> EffectiveModulus { get; }

        /// <summary>
        /// The creep coefficient, symbolic so the expression carries through to LaTeX.
        /// </summary>
        public CalcExpr Phi { get; }

        /// <summary>
        /// Outside this assembly, a LongTerm can only be obtained through Creeping.
        /// </summary>
        internal LongTerm(CalcValue<Pressure> effectiveModulus, CalcExpr phi)
        {
            EffectiveModulus = effectiveModulus;
            Phi = phi;
        }
    }

    /// <summary>
    /// <paramref name="ecm"/> reduced for creep <c>φ(t, t₀)</c> — EC2 Eq. 7.20 — via the section's
    /// version's <see cref="IEurocode2Version.EffectiveModulus"/>.
    /// </summary>
    public static LongTerm Creeping(IEurocode2Version version, Pressure ecm, double phi)
    {
        var creepCoefficient = new CalcExpr(
            Expr.Var(
                (SymbolDef)"\\varphi(t,t_0)",
                phi,
                2) with
        {
            Label = "creep coefficient",
            Explanation = "The creep coefficient on the Creep and Shrinkage page: the quasi-permanent " +
                "load is sustained, so the concrete creeps under it."
        },
            1);
        // E_cm is wrapped as a named expression in GPa so the version's effective-modulus formula
        // receives a traced value, not a bare number.
        CalcValue<Pressure> ecmValue =
            Expr.Named(
                    (SymbolDef)"E_{\\mathrm{cm}}",
                    Expr.Var(
                        (SymbolDef)"E_{\\mathrm{cm}}",
                        ecm,
                        PressureUnit.Gigapascal) with
                    { Label = "concrete elastic modulus" }).AsCalcValue<Pressure>(
                PressureUnit.Gigapascal);
        // The same creep-coefficient expression feeds both the effective modulus and Phi, so the
        // wording and the modulus always cite the same φ.
        return new LongTerm(version.EffectiveModulus(ecmValue, creepCoefficient), creepCoefficient);
    }
}
