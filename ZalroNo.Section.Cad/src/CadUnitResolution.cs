using System;

namespace ZalroNo.Section.Cad;

/// <summary>
/// The unit a drawing resolved to, and whether the drawing said so or the caller's policy supplied the unit.
/// </summary>
public abstract record CadUnitResolution
{
    /// <summary>
    /// The constructor is private, so Declared and Assumed are the only cases.
    /// </summary>
    private CadUnitResolution(CadUnit unit)
    {
        Unit = unit;
    }

    public CadUnit Unit { get; }

    /// <summary>
    /// Match makes callers handle both cases, which keeps an assumed unit from passing silently as
    /// a declared one.
    /// </summary>
    public abstract TResult Match<TResult>(Func<Declared, TResult> declared, Func<Assumed, TResult> assumed);

    /// <summary>The unit the drawing itself names.</summary>
    public sealed record Declared : CadUnitResolution
    {
        public Declared(CadUnit unit) : base(unit)
        {
        }

        public override TResult Match<TResult>(Func<Declared, TResult> declared, Func<Assumed, TResult> assumed) => declared(this);
    }

    /// <summary>The unit the caller's <see cref="CadUnitPolicy"/> supplied to stand in for one the drawing does not state.</summary>
    public sealed record Assumed : CadUnitResolution
    {
        public Assumed(CadUnit unit) : base(unit)
        {
        }

        public override TResult Match<TResult>(Func<Declared, TResult> declared, Func<Assumed, TResult> assumed) => assumed(this);
    }
}
