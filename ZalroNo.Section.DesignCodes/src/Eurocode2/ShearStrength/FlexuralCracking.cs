using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

// Flexural-crack precondition for shear: it applies only to a prestressed section
// and compares the uncracked stress at the governing extreme fibre with a limit.
internal sealed class FlexuralCracking
{
    // Null = not applicable (a non-prestressed section).
    public static FlexuralCracking? Under(
        ConcreteSection section, Force N, Torque M_x, Torque M_y, Pressure limit) =>
        section is PrestressedSection
            ? new FlexuralCracking(section, N, M_x, M_y, limit)
            : null;

    private readonly Lazy<ConcreteStressField> _field;
    private readonly Pressure _limit;

    // Lazy, because the uncracked state is only computed once a check asks for it.
    private FlexuralCracking(
        ConcreteSection section, Force N, Torque M_x, Torque M_y, Pressure limit)
    {
        // Lazy's default mode computes the field at most once, shared by every axis and fibre
        // later queried.
        _field = new Lazy<ConcreteStressField>(
            () => section.CalculateUncrackedStress(N, M_x, M_y).ConcreteStressField);
        _limit = limit;
    }

    // Does the uncracked stress meet the limit on the check's governing side?
    public bool Cracks(ShearAxis axis, bool maxFibre)
    {
        // With no default arm, any axis other than Vy or Vx throws SwitchExpressionException.
        var ang = axis switch
        {
            ShearAxis.Vy => Angle.Zero,
            ShearAxis.Vx => Angle.FromDegrees(-90),
        };
        var (σmax, σmin) = _field.Value.GetStressAtExtremeFibres(ang);
        var governing = maxFibre ? σmax : σmin;
        // A stress exactly at the limit counts as cracked.
        return governing >= _limit;
    }
}
