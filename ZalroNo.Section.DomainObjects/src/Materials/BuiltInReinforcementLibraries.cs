using System;
using System.Collections.Generic;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The reinforcement libraries shipped with the product: one <see cref="MaterialLibrary"/>
/// per adopted code or published table.
/// </summary>
public static class BuiltInReinforcementLibraries
{
    /// <summary>
    /// Reinforcement to EN 1992-1-1 itself, the code the product calculates to.
    /// </summary>
    public static MaterialLibrary Eurocode2 { get; } = new()
    {
        Id = "eurocode-en-1992-1-1-reinforcement",
        Name = "EC2",
        Description =
            "Reinforcement to EN 1992-1-1, with the ductility classes of its Annex C table C.1. This is the code the product calculates to.",
        Region = "European",
        InForce = new InForcePeriod(new DateOnly(2011, 5, 2)),
        Flag = StandardFlag.EuropeanUnion,
        IsBuiltIn = true,
        SortOrder = 0
    };

    /// <summary>
    /// The Swedish adoption of EN 10080. The standard is not held, so no in-force period
    /// is given.
    /// </summary>
    public static MaterialLibrary SsEn10080 { get; } = new()
    {
        Id = "ss-en-10080",
        Name = "SS-EN 10080",
        Description =
            "The Swedish adoption of EN 10080. The standard is not held, so the bar carries EN 1992-1-1 Annex C class C and the forming method SS 212540 states for it.",
        Region = "Swedish",
        Flag = StandardFlag.Sweden,
        IsBuiltIn = true,
        SortOrder = 1
    };

    /// <summary>
    /// BBK 04 tabell 7:231a. No in-force period: the table is advice, not regulation.
    /// </summary>
    public static MaterialLibrary Bbk04 { get; } = new()
    {
        Id = "bbk-04-reinforcement",
        Name = "BBK 04",
        Description =
            "Swedish reinforcement as BBK 04 tabell 7:231a lists it. The table states no period it governed: it is a Råd - Boverket's own advice - where BBK 04's concrete tables reproduce boxed BKR regulation text, so no regulation ever gave these rows force. Strain is deferred to the bars' material standards, so each grade carries BBK 04 §7.3.1's minimum instead.",
        Reference = "tabell 7:231a",
        Region = "Swedish",
        Flag = StandardFlag.Sweden,
        IsBuiltIn = true,
        IsSuperseded = true,
        SortOrder = 2
    };

    /// <summary>
    /// NR 1988 §6:6231, in force from 1989-01-01 until 1994-01-01.
    /// </summary>
    public static MaterialLibrary Nr1988 { get; } = new()
    {
        Id = "nr-1988-reinforcement",
        Name = "NR 1988",
        Description =
            "Swedish reinforcement as Nybyggnadsregler (BFS 1988:18) §6:6231 tabulates it, hot-rolled bars and cold-drawn mesh alike. Ks 40's characteristic strength falls with bar diameter, so it is published as three grades rather than one.",
        Reference = "§6:6231",
        Region = "Swedish",
        InForce = new InForcePeriod(new DateOnly(1989, 1, 1), new DateOnly(1994, 1, 1)),
        Flag = StandardFlag.Sweden,
        IsBuiltIn = true,
        IsSuperseded = true,
        SortOrder = 3
    };

    /// <summary>Every shipped library, in display order.</summary>
    public static IReadOnlyList<MaterialLibrary> All { get; } =
    [
        Eurocode2, SsEn10080, Bbk04, Nr1988
    ];
}
