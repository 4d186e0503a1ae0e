namespace ZalroNo.Section.DomainObjects.Insights;

/// <summary>
/// One ranked, explainable engineering finding — a single "why" the calculator can give about its result.
/// Immutable value built once per finding; <see cref="Root"/> is the <b>live</b> tree node the finding
/// arose from, so the UI derives the same display, tooltip and breakdown a variable row uses instead of
/// holding stale strings (the live-at-source rule).
///
/// <para>Invariant: <see cref="HeadlineDisplay"/> is a preformatted, dimension-aware string, formatted by the
/// owning quantity type rather than the UI guessing the unit.
/// Values are SI; the single consuming <c>Display</c> converter localises for the user's unit system.</para>
/// </summary>
/// <remarks>
/// <b>Why a record, and why an immutable type that is not <c>BaseViewModel</c>.</b> A finding is a value, not
/// an editable model: compare findings by what they say, and <c>with</c> a copy for a re-rank (live-recompute
/// visual tiers) — both come free from a record. <c>BaseViewModel</c> is the <i>mutable</i>, per-property-
/// notifying base for models the engineer edits in place; an immutable value deliberately opts out of it and
/// so does not pull in the MVVM base or <c>INotifyPropertyChanged</c>.
///
/// <para><b>Why the truth lives in two places that both exist.</b> The value truth is best shown as an
/// annotated substitution, which only the expression tree can produce — so <see cref="Root"/> is a live
/// <see cref="ZalroNo.Section.DomainObjects.Expressions.Expr"/> and the details data template renders it
/// as two rows (symbolic + substituted with every length in the display unit), exactly the variable rows'
/// <c>SymbolicValue</c>/<c>SubstitutedValue</c>. That tree row is <b>computed data, not state, so it is a
/// read-time projection, not copied onto the record</b> (rule 1 — see <c>DesignInsight.xaml</c>), and it is
/// what makes "the calculator explains itself" a first-class, teachable feature. The preformatted
/// <see cref="HeadlineDisplay"/> is that same value narrowed to a single line for the turning-point overview,
/// where vertical room is scarce; the two cover the overview↔details split.</para>
///
/// <para><b>Why <c>Root</c> is an <c>Expr</c> and not a <c>CalcValue&lt;T&gt;</c>.</b> A <c>CalcValue&lt;T&gt;</c>
/// carries a <i>phantom</i> <c>T</c> its tree never uses at runtime — the type image exists for compile-time
/// safety and generic flows through the quantity-specific constructors, but the node itself is untyped from
/// the renderer's view. So holding it as non-generic <c>Expr</c> carries exactly what the template reads
/// (<c>ToSymbol()</c> / <c>Result</c> / <c>Definition</c>) with no loss, and neatly makes findings with
/// <i>any</i> engineering quantity — forces, spacing ratios, utilisation — first-class values instead of a
/// single generic <c>DesignInsight&lt;T&gt;</c> that still could not hold a mixed list.</para>
///
/// <para><b>Why per-code option provenance is not a field here.</b> A "which combination" finding is a
/// per-option loss; the calculator retained only the best index and discarded the rest. Threading that would
/// re-parameterize every code <c>WithParameter</c> and its menu provenance — a large refactor with no
/// current consumer. <see cref="GoverningLoadCaseId"/> / <see cref="GoverningLoadCaseName"/> are populated when
/// the loss is already keyed by combination (the squash veto); per-code
/// (combination, governing parameter, loss) is deferred until a finding actually renders "among options".</para>
/// </remarks>
public sealed record DesignInsight
{
    /// <param name="Kind">The failure pattern; a stable tag a viewmodel pre-processor matches on to decorate
    /// chart primitives, independent of the display text alongside it.</param>
    /// <param name="Severity">Ranking class; governs the 1–5 cap and the cause ↔ component superiority.</param>
    /// <param name="Title">Short, decisive headline. <b>Both</b> <see cref="Summary"/> and
    /// <see cref="Message"/> derive from this one token, so the collapsed line and the expanded detail
    /// always name the same thing in different words.</param>
    /// <param name="Summary">"The what" — the one-line finding shown <b>collapsed</b> (<c>TextTrimming="CharacterEllipsis"</c>),
    /// re-measured at each surface width so its truncation is per-width, not baked once.</param>
    /// <param name="Message">"The what" <b>and</b> its "what to do", expanded — the drill-down that explains the count.</param>
    /// <param name="Root">Live expression whose value is the finding's number; the details template reads it
    /// as symbolic + substituted rows (<c>AnnotationView</c>), its display/tooltip drilldown free — not snapshots.</param>
    /// <param name="HeadlineDisplay">The headline's preformatted display string (display unit, preformatted by the
    /// owning quantity type) — the formula when short enough, else a descriptive line.</param>
    /// <param name="HeadlineIsFormula">Whether <see cref="HeadlineDisplay"/> is the formula or the
    /// descriptive fallback.</param>
    /// <param name="Ec2Reference">The EC2 clause the finding is anchored to, or empty when none applies.</param>
    /// <param name="GoverningLoadCaseId">The load case the finding is keyed to, so the combination pick can
    /// switch to it with one click; <see cref="System.Guid.Empty"/> for a whole-design finding.</param>
    /// <param name="GoverningLoadCaseName">The display name of <see cref="GoverningLoadCaseId"/>, carried so the
    /// clickable action needs no name lookup; empty for a whole-design finding.</param>
    public DesignInsight(InsightKind Kind, InsightSeverity Severity, string Title, string Summary, string Message,
        Expressions.Expr Root, string HeadlineDisplay, bool HeadlineIsFormula, string Ec2Reference,
        Guid GoverningLoadCaseId, string GoverningLoadCaseName)
    {
        // The parameters share their names with the properties, so the this. prefix is what makes
        // these assignments reach the properties. Without it, each parameter would be assigned to
        // itself and every property would keep its default. A with copy never runs this
        // constructor, so anything added here would not apply to copies.
        this.Kind = Kind;
        this.Severity = Severity;
        this.Title = Title;
        this.Summary = Summary;
        this.Message = Message;
        this.Root = Root;
        this.HeadlineDisplay = HeadlineDisplay;
        this.HeadlineIsFormula = HeadlineIsFormula;
        this.Ec2Reference = Ec2Reference;
        this.GoverningLoadCaseId = GoverningLoadCaseId;
        this.GoverningLoadCaseName = GoverningLoadCaseName;
    }

    /// <summary>
    /// Record equality compares the eleven stored properties. HeadlineValue is computed and has no
    /// backing field, so it never takes part, and Root is compared by Expr's own equality.
    /// </summary>
    public InsightKind Kind { get; init; }

    /// <summary>
    /// Init-only, so a re-rank makes a changed copy with with and leaves the finding already shown
    /// or compared untouched.
    /// </summary>
    public InsightSeverity Severity { get; init; }

    /// <summary>
    /// Title, Summary and Message are consecutive string arguments, so a positional call that swaps
    /// any two of them still compiles and only shows up as wrong text.
    /// </summary>
    public string Title { get; init; }

    /// <summary>The one-line "what" shown collapsed; truncated to fit its row.</summary>
    public string Summary { get; init; }

    /// <summary>"The what" and its "what to do" when the row is expanded — a drill-down into the same teaching
    /// (mockup 06).</summary>
    public string Message { get; init; }

    /// <summary>The insight's live expression; the details template renders its symbolic and substituted values
    /// (<c>AnnotationView</c>) so the variable panel's visual language applies uniformly. The overview's
    /// formula-that-fits is carried separately as <see cref="HeadlineDisplay"/>.</summary>
    public Expressions.Expr Root { get; init; }

    /// <summary>The headline's displayed string in the user's chosen unit system (SI by default; pre-formatted
    /// by its owning quantity type). A pure display concern, kept off the value node.</summary>
    public string HeadlineDisplay { get; init; }

    /// <summary>Whether <see cref="HeadlineDisplay"/> is the formula rather than the descriptive fallback
    /// sentence.</summary>
    public bool HeadlineIsFormula { get; init; }

    /// <summary>The EC2 clause the finding is anchored to; empty when no EC2 clause applies.</summary>
    public string Ec2Reference { get; init; }

    /// <summary>The load case keying the finding, so the combination pick can switch to it with one click;
    /// <see cref="System.Guid.Empty"/> for a whole-design finding.</summary>
    public Guid GoverningLoadCaseId { get; init; }

    /// <summary>Display name of <see cref="GoverningLoadCaseId"/> (e.g. "Ultimate 2"), so the clickable action
    /// needs no name lookup; empty for a whole-design finding.</summary>
    public string GoverningLoadCaseName { get; init; }

    /// <summary>The finding's number — the live root's evaluated value, SI; the
    /// displayed headline is this through its owning quantity type. A projection of
    /// <see cref="Root"/>, not state.</summary>
    public double HeadlineValue => Root.Evaluate();

    /// <summary>
    /// The out parameters follow the constructor's order exactly, so a positional pattern lines up
    /// with construction. Reordering one side without the other still compiles wherever the moved
    /// values share a type, as the six strings do.
    /// </summary>
    public void Deconstruct(out InsightKind Kind, out InsightSeverity Severity, out string Title, out string Summary,
        out string Message, out Expressions.Expr Root, out string HeadlineDisplay, out bool HeadlineIsFormula,
        out string Ec2Reference, out Guid GoverningLoadCaseId, out string GoverningLoadCaseName)
    {
        // As in the constructor, the out parameters shadow the properties. Without this., each
        // line would read an unassigned out parameter and fail to compile.
        Kind = this.Kind;
        Severity = this.Severity;
        Title = this.Title;
        Summary = this.Summary;
        Message = this.Message;
        Root = this.Root;
        HeadlineDisplay = this.HeadlineDisplay;
        HeadlineIsFormula = this.HeadlineIsFormula;
        Ec2Reference = this.Ec2Reference;
        GoverningLoadCaseId = this.GoverningLoadCaseId;
        GoverningLoadCaseName = this.GoverningLoadCaseName;
    }
}
