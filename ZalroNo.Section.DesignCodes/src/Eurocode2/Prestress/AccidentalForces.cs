using System;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The forces the brittle-failure criterion reads for a case: the frequent-combination partner the caller
/// pairs with it, or the case's own forces where none is paired.
/// </summary>
public sealed record AccidentalForces(IForceComponents Forces)
{
    public static AccidentalForces Of(IDesignCase lc, Func<IDesignCase, IForceComponents?>? partner, IForceComponents own)
        => new(partner?.Invoke(lc) ?? own);
}
