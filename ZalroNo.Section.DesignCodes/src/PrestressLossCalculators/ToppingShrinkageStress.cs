using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>EC2 3.3.4(10) — LC3's concrete shrinkage stress on the net section.</summary>
public abstract record ToppingShrinkageStress
{
    /// <summary>
    /// Private, so the only cases are the three nested records.
    /// </summary>
    ToppingShrinkageStress()
    {
    }

    /// <summary>
    /// No topping. The net-section shrinkage case is not applicable, so the N term is zero —
    /// content, not missing data.
    /// </summary>
    public sealed record NoTopping : ToppingShrinkageStress
    {
        /// <summary>
        /// A single shared instance serves as the no-topping case.
        /// </summary>
        public static NoTopping Instance { get; } = new NoTopping();
    }

    /// <summary>An EC2 3.3.4(10) stress; its derivation is on the carrying CalcValue.</summary>
    public sealed record Released(CalcValue<Pressure> Stress) : ToppingShrinkageStress;

    /// <summary>Genuine deferred data — the computation was given no numbers.</summary>
    public sealed record NotComputable(string Reason) : ToppingShrinkageStress;
}
