using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>One arm of a detailing rule: the ratio it checks, the bound that ratio is read against and the clause.</summary>
public interface IDetailingArm
{
    Expr Ratio { get; }

    ArmBound Bound { get; }

    string Clause { get; }
}
