using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The age <c>t</c> the creep function <c>φ(t, t₀)</c> is evaluated at –
/// EN 1992-1-1 §3.1.4: either the design working life or an age in days
/// the designer names.
///
/// A <em>designer act</em>, not a style toggle, so it is named and recorded
/// per calculation.
/// </summary>
[JsonDerivedType(typeof(CreepEvaluationAge.DesignWorkingLife), "designWorkingLife")]
[JsonDerivedType(typeof(CreepEvaluationAge.Manual), "manual")]
public abstract record CreepEvaluationAge
{
    /// <summary>
    /// A private constructor leaves the two nested records as the only cases, so the two branches
    /// of Match cover every value.
    /// </summary>
    private CreepEvaluationAge()
    {
    }

    /// <summary>
    /// Written to JSON with the discriminator "designWorkingLife".
    /// </summary>
    public sealed record DesignWorkingLife : CreepEvaluationAge
    {
        public override T Match<T>(
            Func<T> designWorkingLife,
            Func<double, T> manual) =>
            designWorkingLife();
    }

    /// <summary>
    /// Written to JSON as "manual"; Days is passed to the manual branch exactly as stored.
    /// </summary>
    public sealed record Manual(double Days) : CreepEvaluationAge
    {
        public override T Match<T>(
            Func<T> designWorkingLife,
            Func<double, T> manual) =>
            manual(Days);
    }

    /// <summary>The standing default – the design working life.</summary>
    public static readonly CreepEvaluationAge Default = new DesignWorkingLife();

    /// <summary>
    /// The caller must supply both branches, so adding a case breaks every call site until that
    /// case is handled.
    /// </summary>
    public abstract T Match<T>(
        Func<T> designWorkingLife,
        Func<double, T> manual);
}
