using ZalroNo.Section;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Designation and unit weight of the cast concrete: plain hardened concrete, plus an increment
/// when reinforced and another when wet.
/// </summary>
public sealed record ConcreteWeight(bool Reinforced, bool Wet)
{
    /// <summary>24.0 kN/m3 — hardened plain concrete.</summary>
    public const double PlainHardened_kNPerM3 = 24.0;
    /// <summary>1.0 kN/m3 — RC or WET increment, each independently.</summary>
    public const double Increase_kNPerM3 = 1.0;

    /// <summary>The prestressed slab class: reinforced, never wet.</summary>
    public static ConcreteWeight PrestressedSlab { get; } = new(Reinforced: true, Wet: false);

    /// <summary>Unit weight of the cast concrete in kN/m3: 24.0 + RC (1.0) + WET (1.0).</summary>
    public double UnitWeight_kNPerM3 =>
        PlainHardened_kNPerM3 + (Reinforced ? Increase_kNPerM3 : 0) +
        (Wet ? Increase_kNPerM3 : 0);
}
