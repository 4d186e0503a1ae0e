namespace ZalroNo.Section.Core.Projections
{
    /// <summary>
    /// What the current section looks like in near a second of work — the one-view card a person
    /// arrives at: the verdict in plain words, the badge beside it, the bar layout, and every check's
    /// result under its stated clause. Whoever puts the question, and whichever surface carries it,
    /// is left with nothing to derive from the run.
    ///
    /// It rests on two facts and nothing else. The verdict is the strength settled for this section's
    /// own elements — exactly what <see cref="RunVerification"/> and the governing-check label
    /// already decide, so it has to agree with the printed set of checks while <i>Checking</i>. A
    /// clean run that evaluated no row beside this one is no verdict here: silence, rather than a
    /// confident 'passes' beside nine tabs of somebody else's names. And the layout is the
    /// description the generator writes from the catalogues the
    /// <see cref="DomainObjects.Analysis.Reinforcement.Summary.ReinforcementDescriptor" /> is drawn
    /// from — never a second format string.
    /// </summary>
    public sealed record CurrentDesignCard(
        RunVerification Verdict,
        string Badge,
        DesignCodes.Checks.DesignCheckStatus Tone,
        string Layout,
        Models.DesignChecks.DesignCheckRun Run,
        System.Collections.Immutable.ImmutableList<DesignCodes.Checks.DesignCheckResult> Checks,
        string FootLine);
}
