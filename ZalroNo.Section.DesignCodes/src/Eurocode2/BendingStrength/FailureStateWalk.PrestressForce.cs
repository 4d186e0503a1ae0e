using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    private sealed partial class Walker
    {
        // The prestress force P the decompression solve was under, in kN; null where the section carries no
        // positive prestress force. Stated once: the (true, null) marker caches every early return.
        private StepExpr? PrestressForce()
        {
            if (_prestressForce.Found)
                return _prestressForce.Step;
            _prestressForce = (true, null!);

            if (section is not PrestressedSection prestressed)
                return null;
            var force = prestressed.DecompressionSolve.PrestressForce;
            if (!(force.Newtons > 0d))
                return null;

            var p = Expr.Var("P", force.Kilonewtons, units.ForceLabel) with { Label = "prestress force" };
            _prestressForce = (true, Expr.Step("P", p, FailureStateWalkCopy.PrestressForce, units.ForceKn));
            return _prestressForce.Step;
        }
    }
}
