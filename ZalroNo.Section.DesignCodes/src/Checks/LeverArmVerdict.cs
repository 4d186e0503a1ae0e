namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>What the lever-arm tally decides for a check: a ranked case, a withheld one, or a flagged one.</summary>
public abstract record LeverArmVerdict<TCase>
{
    private LeverArmVerdict()
    {
    }

    /// <summary>The ranked governing case, with its own lever-arm flag where it carries one.</summary>
    public sealed record Ranked(TCase Case, string? Flag) : LeverArmVerdict<TCase>;

    /// <summary>A case withheld from the ranking, with the caveat and the remedy the row shows.</summary>
    public sealed record Withheld(TCase Case, string Caveat, string? DetailNote) : LeverArmVerdict<TCase>;

    /// <summary>The governing case, reported with the lever-arm flag the caveat names.</summary>
    public sealed record Flagged(TCase Case, string Caveat) : LeverArmVerdict<TCase>;
}
