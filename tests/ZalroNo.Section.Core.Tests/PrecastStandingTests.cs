using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.Tests;

public sealed class PrecastStandingTests
{
    /// <summary>
    /// A row the engine could not evaluate (its could-not-evaluate Warning, as the deflection rows give where the
    /// deflections were not solved) stands in the member's reading as a check not computed, its caveat the gap's cause.
    /// </summary>
    [Fact]
    public void ARowThatCouldNotBeEvaluatedIsAGapNotAVerdict()
    {
        const string Why = "The deflections are not solved at x = 4.00 m.";
        var sag = new DesignCheckResult(DesignCheckType.MemberSag, DesignCheckCategory.SLS, "Sag", "7.4.1(4)",
            DesignCheckStatus.Warning, new RowUtilization.Measured(0), "-", Guid.Empty, true, null, DesignCheckDisclosure.For(Why));

        Assert.IsType<Absence.NotComputed>(FamilyWorst.Of([sag]).Absences.Stresses);
        var gap = Assert.Single(MemberGap.DidNotRun([(sag, null, Stage.FinalLong)], 1));
        Assert.Equal(new GapCause.Stated(Why), gap.Cause);
    }

    /// <summary>A family whose only measured check failed reads as failing.</summary>
    [Fact]
    public void AFamilyWhoseOnlyMeasuredCheckFailedFails()
    {
        var sag = new DesignCheckResult(DesignCheckType.MemberSag, DesignCheckCategory.SLS, "Sag", "7.4.1(4)",
            DesignCheckStatus.Fail, new RowUtilization.Measured(1.2), "-", Guid.Empty, true, null);

        Assert.True(FamilyWorst.Of([sag]).Stresses!.Fails);
    }
}
