/*
 * Tallies lever-arm outcomes across one profile's design cases and turns them into a single check
 * row. Callers report each case through Withholds, Withhold or Record, then call Row (or Decide)
 * with the governing case. The three fields are the only state, and they carry over between those
 * calls, so all recording must happen before Row. Decide chooses a ranked, withheld or flagged
 * verdict, and Row maps it onto the context's CouldNotEvaluate, FlaggedVerdict or Row call.
 */
using System.Diagnostics;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The lever-arm ruling carried across one profile's design combinations.</summary>
internal sealed class LeverArmTally<TInput, TCase>
    where TInput : ICheckInput<TCase>
    where TCase : class, IDesignCase
{
    /// <summary>
    /// Flag text keyed by case Id; a later Record for the same Id overwrites the earlier flag.
    /// </summary>
    private readonly Dictionary<Guid, string> _flags = [];
    /// <summary>
    /// Null until some case is withheld; then holds that case, its caveat and an optional remedy.
    /// </summary>
    private (TCase Lc, string Caveat, string? Remedy)? _withheld;
    /// <summary>
    /// The flagged case with the highest utilisation seen so far, named in the caveat when the
    /// governing case has no flag of its own.
    /// </summary>
    private (TCase Lc, double Utilization)? _mostUtilisedFlagged;

    public bool HasWithheld => _withheld is not null;

    public bool Withholds(TCase lc, ShearLeverArm arm)
    {
        // Only a NotConverged arm withholds; any other arm returns false and leaves the tally
        // untouched.
        if (arm is not ShearLeverArm.NotConverged)
            return false;

        Withhold(lc, "Lever arm solve did not converge.");
        return true;
    }

    public void Withhold(TCase lc, string caveat)
    {
        // ??= keeps the first withheld case, so a later call with a different caveat changes
        // nothing.
        _withheld ??= (lc, caveat, Remedy: null);
    }

    public void Withhold(TCase lc, string caveat, string remedy)
    {
        _withheld ??= (lc, caveat, remedy);
    }

    public void Record(TCase lc, string? flag, double utilization)
    {
        // A null flag records nothing, so the case neither enters _flags nor competes for the
        // most-utilised slot.
        if (flag is null)
            return;

        _flags[lc.Id] = flag;
        // Strict > keeps the earlier case on a tie: B at 0.7 recorded after A at 0.7 leaves A.
        if (_mostUtilisedFlagged is null || utilization > _mostUtilisedFlagged.Value.Utilization)
            _mostUtilisedFlagged = (lc, utilization);
    }

    public LeverArmVerdict<TCase> Decide((TCase Lc, double Utilization)? governing)
    {
        // A failing governing case (ratio above 1.0) outranks a withheld one: governing 1.2 with
        // another case withheld still gives Ranked, carrying that case's own flag or null.
        if (governing is { Utilization: > 1.0 } failing)
            return new LeverArmVerdict<TCase>.Ranked(failing.Lc, _flags.GetValueOrDefault(failing.Lc.Id));

        if (_withheld is { } withheld)
            return new LeverArmVerdict<TCase>.Withheld(withheld.Lc, withheld.Caveat, withheld.Remedy);

        // Needs both a flagged case and a governing one; the verdict names the governing case, not
        // the flagged one.
        if (_mostUtilisedFlagged is { } flagged && governing is { } g)
            return new LeverArmVerdict<TCase>.Flagged(g.Lc, FlagCaveat(reported: g.Lc, flagged: flagged.Lc));

        // Only reached without a governing case when nothing was withheld either, which throws.
        return governing is { } ranked
            ? new LeverArmVerdict<TCase>.Ranked(ranked.Lc, null)
            : throw new InvalidOperationException("No case was ranked and none was withheld; invariant violated.");
    }

    /// <summary>Builds the row from the governing case's utilisation and payload.</summary>
    /// <typeparam name="TPayload">The popup payload the row carries.</typeparam>
    public DesignCheckResult Row<TPayload>(
        CheckContext<TInput, TCase> ctx,
        (TCase Lc, double Utilization, TPayload Payload)? governing,
        string? detailNote,
        string? scope = null)
        where TPayload : class, IPopupDesignResult =>
        Row(
            ctx,
            governing is var (lc, utilization, _) ? (lc, utilization) : null,
            _ => new LeverRow(
                RowUtilization.Of(governing!.Value.Utilization, new UnboundedCause.InItsDeficitShape()),
                governing.Value.Payload,
                detailNote,
                Caveat: null,
                PublishedComparison: null),
            scope);

    public DesignCheckResult Row(
        CheckContext<TInput, TCase> ctx,
        (TCase Lc, double Utilization)? governing,
        Func<TCase, LeverRow> build,
        string? scope = null)
    {
        // Decide runs first, so a withheld verdict returns CouldNotEvaluate and build is never
        // called.
        var verdict = Decide(governing);
        if (verdict is LeverArmVerdict<TCase>.Withheld w)
            return ctx.CouldNotEvaluate(w.Case.Name, w.Case.Id, w.Caveat, false, null, w.DetailNote);

        // The non-withheld verdicts all hold a governing case.
        var clear = governing!.Value.Lc;
        // build gets the governing case, which may differ from the case named in a Flagged caveat.
        var row = build(clear);

        // A Ranked row that is not a measured ratio at or below 1.0 puts its flag ahead of scope
        // and row caveat; a passing measured row drops the flag and joins scope onto the detail
        // note instead.
        return verdict switch
        {
            LeverArmVerdict<TCase>.Flagged f => ctx.FlaggedVerdict(
                row.Utilization,
                clear.Name,
                clear.Id,
                f.Caveat,
                row.Popup,
                LeverCaveats.Join(scope, row.DetailNote)),
            LeverArmVerdict<TCase>.Ranked r
                when row.Utilization is not RowUtilization.Measured { Ratio: <= 1.0 } =>
                    ctx.Row(
                        row.Utilization,
                        clear.Name,
                        clear.Id,
                        row.Popup,
                        row.DetailNote,
                        caveat: LeverCaveats.Join(r.Flag, LeverCaveats.Join(scope, row.Caveat)),
                        publishedComparison: row.PublishedComparison),
            LeverArmVerdict<TCase>.Ranked =>
                ctx.Row(
                    row.Utilization,
                    clear.Name,
                    clear.Id,
                    row.Popup,
                    LeverCaveats.Join(scope, row.DetailNote),
                    caveat: row.Caveat,
                    publishedComparison: row.PublishedComparison),
            LeverArmVerdict<TCase>.Withheld => throw new UnreachableException(
                "A withheld verdict returned before its row was built.")
        };
    }

    /// <summary>
    /// _flags always holds flagged.Id, because Record fills _flags before it sets
    /// _mostUtilisedFlagged. Example: with A unflagged and B flagged, the copy names B and B's
    /// flag.
    /// </summary>
    private string FlagCaveat(TCase reported, TCase flagged) =>
        _flags.TryGetValue(reported.Id, out var flag)
            ? flag
            : ShearCheckCopy.LeverFlagInLoadCase(flagged.Name, _flags[flagged.Id]);
}

internal static class LeverCaveats
{
    /// <summary>
    /// Space-joins the non-null parts: Join("a", "b") gives "a b", one null yields the other, and
    /// two nulls yield null.
    /// </summary>
    public static string? Join(string? flag, string? caveat) =>
        flag is null ? caveat : caveat is null ? flag : flag + " " + caveat;
}
