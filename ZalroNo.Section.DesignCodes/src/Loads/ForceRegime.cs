using System;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
///     The Annex-J case regime for one design case's axial force alone: tension, flexural (bending only) or
///     compression.
/// </summary>
/// <remarks>
///     Made a value rather than closed over as delegates.
/// </remarks>
public abstract record ForceRegime
{
    /// <summary>
    ///     The axial force's own magnitude below which it is judged no demand at all — §6.1(1)'s "can
    ///     effectively be treated as bending only" made a first-class rule rather than a magnitude comparison
    ///     each expression recomputes.
    /// </summary>
    internal const double DemandTolerance_kN_kNm = 1e-06;

    /// <summary>
    ///     Eurocode 2 §6.1(1): where the design axial force is low (ʋd=NEd/(Ac·fcd)≤0.1) the rotation capacity
    ///     of the section can effectively be taken as the same as for bending only.
    /// </summary>
    public const double CompressionMemberNu_d = 0.1; // NRT, EN 1992-1-1:2004, 6.1(1).

    /// <summary>
    ///     Whether a value is no demand at all — its magnitude below <see cref="DemandTolerance_kN_kNm" />, the same
    ///     tolerance <see cref="Bends(double)" /> uses.
    /// </summary>
    public static bool IsNoDemand(double value)
    {
        // The comparison is strict, so a magnitude of exactly 1e-6 already counts as demand. One
        // absolute tolerance serves both kN and kNm values.
        return Math.Abs(value) < DemandTolerance_kN_kNm;
    }

    /// <summary>True where the moment demand carries any bending at all — the negation of IsNoDemand at the
    ///     same tolerance.</summary>
    public static bool Bends(double m_kNm)
    {
        return !IsNoDemand(m_kNm);
    }

    /// <summary>
    ///     Whether the force is compression beyond the tolerance (NEd ≤ −<see cref="DemandTolerance_kN_kNm" />).
    /// </summary>
    public static bool Compresses(double n_kN)
    {
        // Inclusive bound: N = -1e-6 compresses, while N = -0.9e-6 does not.
        return n_kN <= -DemandTolerance_kN_kNm;
    }

    /// <summary>
    ///     Resolves this case's axial force into its Annex-J regime: <see cref="Tension" /> where NEd reaches the
    ///     demand tolerance; <see cref="Flexural" /> if the force is no more than a numeric zero (§6.1(1)'s "can be
    ///     treated as bending only") or a compression with ʋd ≤ <see cref="CompressionMemberNu_d" />; else
    ///     <see cref="Compression" />.
    /// </summary>
    /// <param name="n_kN">NEd in kN (positive tension).</param>
    /// <param name="acFcd_kN">Ac·fcd in kN.</param>
    public static ForceRegime Of(double n_kN, double acFcd_kN)
    {
        // Tension is tested first, so it never reads acFcd_kN.
        if (n_kN >= DemandTolerance_kN_kNm)
        {
            return new Tension(n_kN);
        }

        // The band (-1e-6, 1e-6) collapses to Flexural(0, 0), so tiny values of either sign
        // normalise to a clean zero with ʋd = 0.
        if (!Compresses(n_kN))
        {
            return new Flexural(0d, 0d);
        }

        // With Ac·fcd = 5000 kN, N = -300 kN gives ʋd = 0.06, which is Flexural. N = -600 kN gives
        // 0.12, which is Compression. If acFcd_kN is zero, ʋd is +∞ and the case is Compression.
        double nu_d = -n_kN / acFcd_kN;

        // The bound is inclusive on the flexural side: ʋd exactly 0.1 stays Flexural and keeps its
        // signed N and ʋd.
        return nu_d > CompressionMemberNu_d ? new Compression(n_kN) : new Flexural(n_kN, nu_d);
    }

    /// <summary>
    ///     Maps this regime by its scenario.
    /// </summary>
    public T Match<T>(Func<Flexural, T> flexural, Func<Tension, T> tension, Func<Compression, T> compression)
    {
        // No default arm is needed: the base constructor is private, so only these three nested
        // records can derive.
        return this switch
        {
            Flexural f => flexural(f),
            Tension t => tension(t),
            Compression c => compression(c)
        };
    }

    /// <param name="n_kN">NEd in kN.</param>
    private ForceRegime(double n_kN)
    {
        // N is stored as given. IsCompressed (N < 0) is therefore false for the normalised
        // Flexural(0, 0) but true for a flexural compression.
        N_kN = n_kN;
    }

    /// <summary>
    ///     NEd in kN — negative in compression.
    /// </summary>
    public double N_kN { get; }

    /// <summary>Whether the axial demand is compression (NEd &lt; 0) — the formulation provenance's derived
    ///     <c>IsCompressed</c>.</summary>
    public bool IsCompressed => N_kN < 0d;

    /// <summary>
    ///     The bending-only regime: no axial demand, or a compression with ʋd within
    ///     <see cref="CompressionMemberNu_d" />.
    /// </summary>
    public sealed record Flexural : ForceRegime
    {
        /// <summary>ʋd = NEd/(Ac·fcd) ≤ 0.1 — within which §6.1(1) grants the bending-only rotation capacity via
        ///     the flexural arms (J.7(1), J.2(1)) rather than the cross-section axial equations (G.17–G.20).</summary>
        public double Nu_d { get; }

        /// <param name="n_kN">NEd in kN (negative in compression).</param>
        /// <param name="nu_d">ʋd=NEd/(Ac·fcd) (J.7(1), J.2(1)).</param>
        internal Flexural(double n_kN, double nu_d) : base(n_kN)
        {
            Nu_d = nu_d;
        }
    }

    /// <summary>
    ///     The axial tension regime.
    /// </summary>
    public sealed record Tension : ForceRegime
    {
        /// <param name="n_kN">NEd in kN (positive).</param>
        internal Tension(double n_kN) : base(n_kN)
        {
        }
    }

    /// <summary>
    ///     The axial compression regime, with ʋd beyond <see cref="CompressionMemberNu_d" />.
    /// </summary>
    public sealed record Compression : ForceRegime
    {
        /// <param name="n_kN">NEd in kN (negative).</param>
        internal Compression(double n_kN) : base(n_kN)
        {
        }
    }
}
