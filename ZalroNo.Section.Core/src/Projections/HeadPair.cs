using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The two numbers that read across as one relation, a load effect over the resistance
/// it is held to.
///
/// Every design check category maps to a <see cref="Pair"/> when it reads one demand over
/// one limit, and to a <see cref="NoPair"/> with its reason when it does not.
/// </summary>
public abstract record HeadPair
{
    /// <summary>
    /// Private, so only the nested Pair and NoPair can derive, and every HeadPair is one of the
    /// two.
    /// </summary>
    private HeadPair()
    {
    }

    /// <summary>
    /// Defined categories not listed here fall to the guarded last arm and read as one demand over
    /// one limit. A value outside the enum matches no arm and throws SwitchExpressionException.
    /// </summary>
    public static HeadPair For(DesignCheckType type)
        => type switch
        {
            DesignCheckType.MomentCapacity                    => DemandOverLimit,
            DesignCheckType.ShearCapacity                     => DemandOverLimit,
            DesignCheckType.ShearEnvelope                     => new NoPair(
                "η sums two ratios, V_Ed/V_Rd,max + T_Ed/T_Rd,max"),
            DesignCheckType.TransverseBurstingResistance      => DemandOverLimit,
            DesignCheckType.TorsionalCapacity                 => DemandOverLimit,
            DesignCheckType.TorsionalShearEnvelope            => new NoPair(
                "η sums two ratios, V_Ed/V_Rd,s + T_Ed/T_Rd,s"),
            DesignCheckType.TensileReinforcementArea          => DemandOverLimit,
            DesignCheckType.MinimumBarDiameter                => DemandOverLimit,
            DesignCheckType.MaximumBarDiameter                => DemandOverLimit,
            DesignCheckType.WorkingStressLimit                => DemandOverLimit,
            DesignCheckType.MinimumCover                      => new NoPair(
                "cover is judged against its regime's tolerance, with no derivation of one demand over one limit"),
            DesignCheckType.StrandStress                      => DemandOverLimit,
            DesignCheckType.PrestressedConcreteMinimumCompression => new NoPair(
                "η is an affine ratio of stresses, not one demand over one limit"),
            DesignCheckType.UnrecognisedBarDiameter           => DemandOverLimit,
            DesignCheckType.ExtremeTension                    => new NoPair(
                "it states the largest tension and judges nothing"),
            DesignCheckType.SlsConcreteStress                    => new NoPair(
                "not built: the row carries no derivation"),
            DesignCheckType.SlsSteelStress                       => new NoPair(
                "nothing is computed"),
            DesignCheckType.PanelPunching                     => DemandOverLimit,
            DesignCheckType.PanelDeflection                   => DemandOverLimit,
            DesignCheckType.PanelTransportLifting             => DemandOverLimit,
            DesignCheckType.PanelCrackWidth                   => DemandOverLimit,
            DesignCheckType.PanelWorkingStress                => DemandOverLimit,
            _ when System.Enum.IsDefined(type)                => DemandOverLimit,
        };

    /// <summary>
    /// One shared instance serves every Pair result. Pair has no members, so record equality makes
    /// any two Pair values equal anyway.
    /// </summary>
    private static readonly Pair DemandOverLimit = new();

    /// <summary>One demand over one limit, for every category that reaches a verdict on one.</summary>
    public sealed record Pair : HeadPair;

    /// <summary>
    /// A pair that cannot name its demand and its limit as one quantity, with the
    /// <paramref name="Reason"/> it cannot.
    /// </summary>
    public sealed record NoPair(string Reason) : HeadPair
    {
        public string Reason { get; init; } = Reason;
    }
}
