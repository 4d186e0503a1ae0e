using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections
{
    /// <summary>
    /// One load's row in a sub-combination breakdown: its name and symbol, its
    /// ψ and load factors, and its factored N/Mx/My/Vx/Vy/T demand.
    /// </summary>
    public sealed record SubCombinationBreakdownRow
    {
        /// <summary>Resolved load-case name for this action.</summary>
        public required string LoadName { get; init; }

        /// <summary>Default symbol for this action (G, Q1, P, T).</summary>
        public required string Symbol { get; init; }

        /// <summary>ψ factors (ψ0, ψ1, ψ2) when the role is variable; otherwise null.</summary>
        public required (double Psi0, double Psi1, double Psi2)? Psi { get; init; }

        /// <summary>The factor pair the role produced for this sub-combination.</summary>
        public required LoadFactorPair Factors { get; init; }

        /// <summary>Pre-computed factor (γ or γ·ψ) applied — the value the load
        /// combination already exposes.</summary>
        public required double Factor { get; init; }

        public required bool IsInferior { get; init; }

        /// <summary>
        /// The demand of this load alone, already multiplied by Factor.
        /// </summary>
        public required double N_kN { get; init; }
        public required double Mx_kNm { get; init; }
        public required double My_kNm { get; init; }
        /// <summary>
        /// BreakdownForceColumns takes Vy before Vx, so its positional arguments do not follow this
        /// row's order.
        /// </summary>
        public required double Vx_kN { get; init; }
        public required double Vy_kN { get; init; }
        public required double T_kNm { get; init; }
    }
}

namespace ZalroNo.Section.Core.Projections
{
    /// <summary>
    /// Which force columns the breakdown shows.
    /// </summary>
    public sealed record BreakdownForceColumns(
        bool N, bool Mx, bool My, bool Vy, bool Vx, bool T);
}
