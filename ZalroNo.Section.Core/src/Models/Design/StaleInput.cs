namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Which input a set of proposals was computed from — the thing that can fall behind it while the set
/// stays on screen, and so what the banner above it blames.
/// </summary>
public abstract record StaleInput
{
    /// <summary>
    /// Private so that Design, Brief and Rates stay the only causes. Match takes one parameter per
    /// cause, so adding a cause means widening Match, and every caller, the banner note among them,
    /// must then supply a case before it compiles. No cause can fall through to a default.
    /// </summary>
    private StaleInput()
    {
    }

    /// <summary>The section, or the loads on it.</summary>
    public sealed record Design : StaleInput
    {
        /// <summary>The shared instance.</summary>
        public static readonly Design Instance = new();

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<TResult> design,
            Func<TResult> brief,
            Func<TResult> rates) =>
            design();
    }

    /// <summary>The design brief — strength, cover, exposure class, what is free to vary.</summary>
    public sealed record Brief : StaleInput
    {
        /// <summary>The shared instance.</summary>
        public static readonly Brief Instance = new();

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<TResult> design,
            Func<TResult> brief,
            Func<TResult> rates) =>
            brief();
    }

    /// <summary>The CO₂ and cost rates.</summary>
    public sealed record Rates : StaleInput
    {
        /// <summary>The shared instance.</summary>
        public static readonly Rates Instance = new();

        /// <inheritdoc />
        public override TResult Match<TResult>(
            Func<TResult> design,
            Func<TResult> brief,
            Func<TResult> rates) =>
            rates();
    }

    /// <summary>Picks the arm for this input.</summary>
    public abstract TResult Match<TResult>(
        Func<TResult> design,
        Func<TResult> brief,
        Func<TResult> rates);
}
