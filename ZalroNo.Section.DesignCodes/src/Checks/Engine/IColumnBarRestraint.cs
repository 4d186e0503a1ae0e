using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>How far a compressed column bar lies from a bar the links hold (EC2 9.5.3(6)).</summary>
public interface IColumnBarRestraint
{
    double FarthestFromAHeldBar_mm(ConcreteSection section, int legs, IEnumerable<IDesignCase> ulsCases);
}
