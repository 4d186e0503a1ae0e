namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// A one-per-node annotation applied to a leaf (<see cref="Var"/>) or to a
/// <see cref="NamedExpr"/> carrier.
/// </summary>
public abstract record ExprNote
{
    internal abstract Var On(Var leaf);
    internal abstract NamedExpr On(NamedExpr step);

    /// <summary>Unannotated state.</summary>
    public static readonly ExprNote None = new NoNote();
    /// <summary>
    /// The private constructor means only the nested records can derive, so a note is always
    /// Surface, BehindGlyph or NoNote.
    /// </summary>
    private ExprNote() { }

    /// <summary>Sets the node's <c>Annotation</c>.</summary>
    public sealed record Surface(string Text) : ExprNote
    {
        /// <summary>
        /// The `with` copy runs Var's Annotation init accessor, so Text is passed through
        /// CalculationAnnotation.Validate here as well.
        /// </summary>
        internal override Var On(Var leaf) => leaf with { Annotation = Text };
        internal override NamedExpr On(NamedExpr step) => step with { Annotation = Text };
    }

    /// <summary>Sets the node's <c>Explanation</c> footnote.</summary>
    public sealed record BehindGlyph(string Text) : ExprNote
    {
        internal override Var On(Var leaf) => leaf with { Explanation = Text };
        internal override NamedExpr On(NamedExpr step) => step with { Explanation = Text };
    }

    private sealed record NoNote : ExprNote
    {
        /// <summary>
        /// Returns the same instance, so the node stays reference-equal to its input.
        /// </summary>
        internal override Var On(Var leaf) => leaf;
        internal override NamedExpr On(NamedExpr step) => step;
    }
}

/// <summary>
/// The generic Noted casts back to T: a `with` copy keeps the record's runtime type.
/// </summary>
public static class ExprNoteExtensions
{
    /// <summary>Applies a note to a leaf — <see cref="ExprNote.Surface"/> becomes the leaf's <see cref="Var.Annotation"/>.</summary>
    public static Var Noted(this Var leaf, ExprNote note) => note.On(leaf);

    /// <summary>Applies a note to a carrier — <see cref="ExprNote.Surface"/> becomes the step's <see cref="NamedExpr.Annotation"/>.</summary>
    public static T Noted<T>(this T step, ExprNote note) where T : NamedExpr => (T)note.On(step);
}
