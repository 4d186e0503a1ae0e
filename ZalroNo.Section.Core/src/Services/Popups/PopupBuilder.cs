using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Builds the rows a popup renders from an expression tree: inputs,
/// derivation steps, limit checks, the utilization and its verification.
/// </summary>
public static class PopupBuilder
{
    /// <summary>
    /// Upper bound on the extra operand decimals tried when a quotient must reproduce the displayed
    /// percentage.
    /// </summary>
    private const int MaxExtraOperandDecimals = 10;

    /// <summary>
    /// The verification box rendered anywhere its <c>PopupVerification</c>
    /// appears: its inputs under its own heading, then its derivation.
    /// </summary>
    public static IEnumerable<CalculationStep> VerificationSteps(PopupVerification verification) => verification switch
    {
        PopupVerification.SolvedState solved =>
            InputSteps(solved.Roots, solved.Heading).Concat(DerivationSteps(solved.Roots)),
    };

    /// <summary>
    /// Builds a popup's content from an expression: its inputs, its
    /// derivation, a result row unless the root is itself a step, and the
    /// verification when one is given. The first row opens the first section.
    ///
    /// Usage:
    /// <code>
    ///     var content = PopupBuilder.BuildContent(
    ///         root: MyExpr,
    ///         title: "My Design Step",
    ///         symbol: "x = …",
    ///         reference: "…",
    ///         resultTitle: "Result");
    ///     await popupService.ShowAsync(content);
    /// </code>
    /// </summary>
    public static PopupContent BuildContent(
        Expr root,
        string title,
        string symbol,
        string reference = "",
        string? resultTitle = null,
        string inputsTitle = "Inputs",
        string description = "",
        PopupVerification? verification = null) =>
        InputSteps(root, inputsTitle) is var inputs
        && DerivationSteps(root) is var derivation
        && (root is StepExpr ? [] : new[] { new CalculationStep(resultTitle ?? title, root.ToDerivation(), (root as NamedExpr)?.Annotation, Explanation: (root as NamedExpr)?.Explanation) }) is var result
        && (verification is null ? [] : VerificationSteps(verification)) is var attestation
        && inputs.Concat(derivation).Concat(result).Concat(attestation).ToImmutableArray() is var calculationSteps
        && calculationSteps.SetItem(0, calculationSteps[0] with { IsFirstSection = true }) is var calculationStepsFirstSection
            ? new PopupContent(title, symbol, reference, description,
                ImmutableArray<InputParameter>.Empty, calculationStepsFirstSection)
            : throw new InvalidOperationException();

    /// <summary>
    /// The steps of a derivation, in order: bottom-up through the expression
    /// tree, each step printed at the first place the walk meets it, and
    /// none twice.
    /// </summary>
    public static IEnumerable<CalculationStep> DerivationSteps(Expr root)
    {
        return Rendered(CollectSteps([root]));
    }

    public static IEnumerable<CalculationStep> DerivationSteps(IReadOnlyList<Expr> roots)
    {
        return Rendered(CollectSteps(roots));
    }

    /// <summary>
    /// The <paramref name="head"/> entries come first, in the order given:
    /// a <see cref="StepExpr"/> renders as its rows, a <see cref="Var"/> as a
    /// row titled from its label. Then each remaining step the
    /// <paramref name="roots"/> reach, then each remaining leaf. A step or
    /// variable in <paramref name="head"/> the roots do not reach is refused.
    /// </summary>
    public static IEnumerable<CalculationStep> HeadFirst(
        IReadOnlyList<Expr> head,
        IReadOnlyList<Expr> roots)
    {
        HashSet<object> reached = CollectSteps(roots).ToHashSet(ReferenceEqualityComparer.Instance);
        // Keyed by LaTeX symbol, the same key CollectLeafVars uses for de-duplication.
        HashSet<string> leaves = CollectLeafVars(roots).Select(leaf => leaf.Symbol.ToLaTeX()).ToHashSet();
        HashSet<StepExpr> shown = new(ReferenceEqualityComparer.Instance);
        HashSet<string> shownLeaves = [];
        List<CalculationStep> steps = [];
        foreach (Expr step in head)
        {
            // A head step counts only if the roots reach that same instance. Repeats in head are
            // skipped through the shown set.
            if (step is StepExpr named && reached.Contains(named))
            {
                if (shown.Add(named))
                    steps.AddRange(Rendered([named]));
            }
            else if (step is Var variable && leaves.Contains(variable.Symbol.ToLaTeX()))
            {
                if (shownLeaves.Add(variable.Symbol.ToLaTeX()))
                    steps.Add(new CalculationStep(
                        string.IsNullOrEmpty(variable.Label) ? "" : char.ToUpperInvariant(variable.Label[0]) + variable.Label[1..],
                        variable.ToSymbol() + " = " + variable.Result, variable.Annotation, false,
                        Explanation: variable.Explanation));
            }
            else if (step is StepExpr or Var)
                throw new ArgumentException(
                    "A head must name only what the roots reach.", nameof(head));
        }

        var laidOut = CollectLeafVars(roots);
        return [
            .. steps,
            .. Rendered(CollectSteps(roots).Where(step => !shown.Contains(step))),
            .. laidOut.Where(leaf => !shownLeaves.Contains(leaf.Symbol.ToLaTeX())).Select((leaf, i) =>
                new CalculationStep(
                    "", leaf.ToSymbol() + " = " + leaf.Result, leaf.Annotation, false,
                    Explanation: leaf.Explanation, Label: leaf.Label)),
        ];
    }

    /// <summary>
    /// The tree read from the top down: a carried value prints as its own row
    /// and is not walked further, a step prints before what it rests on, and
    /// the leaves no printed row already names follow under one heading.
    /// </summary>
    public static IEnumerable<CalculationStep> TopDown(
        IReadOnlyList<Expr> roots,
        IReadOnlyList<CarriedValue> carried)
    {
        // TryAdd keeps the first entry when the same expression is carried twice.
        Dictionary<Expr, CarriedValue> named = new(ReferenceEqualityComparer.Instance);
        foreach (var value in carried)
            named.TryAdd(value.Value, value);
        HashSet<Expr> reached = new(ReferenceEqualityComparer.Instance);
        HashSet<Expr> visited = new(ReferenceEqualityComparer.Instance);
        HashSet<string> leafSymbols = [];
        List<Var> leaves = [];
        List<CalculationStep> read = [];

        void Walk(Expr expr)
        {
            // Visited is checked before the carried lookup, so a carried value reached twice
            // prints only once.
            if (!visited.Add(expr))
                return;
            // Carried values are matched before the Var case, so a carried leaf prints under its
            // carried description instead of among the inputs. Its children are never walked, so
            // leaves below it do not appear.
            if (named.TryGetValue(expr, out var carriedValue))
            {
                reached.Add(expr);
                read.Add(new CalculationStep(
                    carriedValue.Description, expr.ToSymbol() + " = " + expr.Result, carriedValue.Annotation, false,
                    Explanation: (expr as Var)?.Explanation));
                return;
            }
            if (expr is Var leaf)
            {
                if (leafSymbols.Add(leaf.Symbol.ToLaTeX()))
                    leaves.Add(leaf);
                return;
            }
            // A step's rows are added before its children are walked, which gives the top-down
            // reading. Nodes that are neither steps nor Vars add no row and only pass the walk on.
            if (expr is StepExpr step)
            {
                reached.Add(step);
                read.AddRange(Rendered([step]));
            }
            foreach (var child in expr.Children) Walk(child);
        }

        foreach (var root in roots) Walk(root);
        // Leaves are filtered by ToSymbol against every printed step and carried value, so an
        // input already named by a printed row is not repeated.
        HashSet<string> derived = reached.Select(node => node.ToSymbol()).ToHashSet();
        // The "Inputs" heading goes on the first remaining leaf only; if every leaf is filtered
        // out, no heading appears.
        return read.Concat(leaves
            .Where(leaf => !derived.Contains(leaf.ToSymbol()))
            .Select((leaf, i) => new CalculationStep(
                i == 0 ? "Inputs" : "", leaf.ToSymbol() + " = " + leaf.Result, leaf.Annotation, false,
                Explanation: leaf.Explanation, Label: leaf.Label)));
    }

    /// <summary>
    /// The derivation steps of <paramref name="roots"/> not already reached
    /// by <paramref name="walkedBefore"/>, each description and derivation
    /// printed once.
    /// </summary>
    public static IEnumerable<CalculationStep> DerivationStepsBeyond(
        IReadOnlyList<Expr> roots,
        IReadOnlyList<Expr> walkedBefore)
    {
        // Steps from walkedBefore are excluded by reference. DistinctBy then also drops distinct
        // instances whose description and derivation print identically.
        HashSet<object> earlier = CollectSteps(walkedBefore).ToHashSet<object>(ReferenceEqualityComparer.Instance);
        return Rendered(CollectSteps(roots)
            .Where(step => !earlier.Contains(step))
            .DistinctBy(step => (step.Description, step.ToDerivation())));
    }

    /// <summary>
    /// A popup's reading: optionally the inputs, then the derivation, the
    /// limit checks, any rows given to precede the verdict, the utilization
    /// and, when given, the verification.
    /// </summary>
    public static IEnumerable<CalculationStep> Build(
        IPopupDesignResult result,
        string utilizationTitle = "Utilisation ratio",
        bool includeInputs = false,
        PopupVerification? verification = null,
        IReadOnlyList<Expr>? readingOrder = null,
        IReadOnlyList<Expr>? offChain = null,
        IReadOnlyList<Expr>? leading = null,
        IEnumerable<CalculationStep>? beforeVerdict = null)
    {
        // The utilization is placed first so that Skip(1) below can drop it when a reading order
        // replaces it.
        var chainRoots = offChain ?? [];
        var roots = new[] { result.UtilizationExpr }
            .Concat(chainRoots)
            .ToArray();
        // The inputs come from the utilization and the off-chain roots only; leaves reached only
        // through leading are not listed.
        if (includeInputs)
        {
            foreach (var inputStep in InputSteps(roots))
            {
                yield return inputStep;
            }
        }

        // Leading expressions go first. Since steps are de-duplicated, any step they reach prints
        // there and not again under the roots.
        foreach (var step in readingOrder is null
            ? DerivationSteps([.. leading ?? [], .. roots])
            : DerivationSteps(
                [.. leading ?? [], .. InReadingOrder(result.UtilizationExpr, readingOrder), .. roots.Skip(1)]))
        {
            yield return step;
        }

        foreach (var check in result.LimitChecks)
        {
            yield return new CalculationStep(check.Description, check.ToLaTeX(),
                Reference: check.EurocodeRef);
        }

        foreach (var step in beforeVerdict ?? [])
        {
            yield return step;
        }

        yield return new CalculationStep(
            utilizationTitle,
            UtilizationDerivation(result.UtilizationExpr, result.UtilizationRatio),
            (result.UtilizationExpr as NamedExpr)?.Annotation);

        if (verification is not null)
        {
            foreach (var step in VerificationSteps(verification))
            {
                yield return step;
            }
        }
    }

    /// <summary>
    /// Each collected step as its rows: a clamp as its verdict, preceded by
    /// its equation when it takes two lines; a governing selection as its
    /// vector; anything else as its derivation, followed by the comparison
    /// when it governs against another value.
    /// </summary>
    private static IEnumerable<CalculationStep> Rendered(IEnumerable<StepExpr> collected)
    {
        foreach (var step in collected)
        {
            // A clamp takes precedence over a governing selection. Its second line has an empty
            // title, so it reads as a continuation of the clamp row.
            if (step.ClampInner is not null)
            {
                if (step.ClampIsOneLine())
                {
                    yield return new CalculationStep(step.Description, step.ClampVerdictLine(),
                        step.Annotation, false, step.EurocodeRef, step.Explanation, null);
                }
                else
                {
                    yield return new CalculationStep(step.Description, step.ClampEquationLine(),
                        step.Annotation, false, step.EurocodeRef, step.Explanation, null);
                    yield return new CalculationStep("", step.ClampVerdictLine(), null);
                }
            }
            else if (step.IsGoverningSelection)
            {
                yield return new CalculationStep(
                    step.Description, step.GoverningVectorLine(), step.Annotation, false,
                    step.EurocodeRef, step.Explanation, null);
            }
            else
            {
                yield return new CalculationStep(
                    step.Description, step.ToDerivation(), step.Annotation, false,
                    step.EurocodeRef, step.Explanation, null);
                // The comparison row has an empty title, so it reads as part of the step above it.
                if (step.GoverningAgainst is not null)
                    yield return new CalculationStep("", step.GoverningComparisonLine(), null);
            }
        }
    }

    /// <summary>
    /// Each leaf variable as its own input row, symbol = value, in the
    /// order the tree's reading meets it, under one heading.
    /// </summary>
    public static IEnumerable<CalculationStep> InputSteps(Expr root, string heading = "Inputs")
    {
        return InputSteps([root], heading);
    }

    public static IEnumerable<CalculationStep> InputSteps(IReadOnlyList<Expr> roots, string heading = "Inputs")
    {
        var vars = CollectLeafVars(roots);

        // Only the first row carries the heading; with no leaves, no rows are produced and no
        // heading appears.
        for (int i = 0; i < vars.Count; i++)
        {
            yield return new CalculationStep(
                i == 0 ? heading : "",
                vars[i].ToSymbol() + " = " + vars[i].Result,
                vars[i].Annotation,
                false,
                Explanation: vars[i].Explanation,
                Label: vars[i].Label);
        }
    }

    /// <summary>
    /// Unique leaf variables in first-appearance order, walking the operands
    /// in the order the math reads — the same symbol reached twice collapses
    /// to one row, so its name prints once.
    /// </summary>
    private static List<Var> CollectLeafVars(IReadOnlyList<Expr> roots)
    {
        HashSet<string> seen = [];
        List<Var> ordered = [];

        void Walk(Expr e)
        {
            if (e is Var v)
            {
                // Leaves are keyed by their LaTeX symbol, not by reference. Distinct Vars with the
                // same symbol collapse, and the first one met supplies the value shown.
                if (seen.Add(v.Symbol.ToLaTeX()))
                    ordered.Add(v);
                return;
            }
            foreach (var c in e.Children) Walk(c);
        }

        foreach (var root in roots) Walk(root);
        return ordered;
    }

    /// <summary>
    /// Steps in reading order — post-order walk through the tree —
    /// de-duplicated by reference, so each is captured once.
    /// </summary>
    private static List<StepExpr> CollectSteps(IReadOnlyList<Expr> roots)
    {
        HashSet<StepExpr> visited = new(ReferenceEqualityComparer.Instance);
        List<StepExpr> ordered = [];
        foreach (var root in roots) Collect(root, visited, ordered);
        return ordered;
    }

    /// <summary>
    /// <paramref name="order"/> itself, provided it reaches exactly the steps
    /// <paramref name="η"/> reaches. Anything else is refused outright.
    /// </summary>
    private static IReadOnlyList<Expr> InReadingOrder(Expr η, IReadOnlyList<Expr> order)
    {
        // The sets are compared by reference. An order that misses a step or adds a foreign one
        // throws, so a reordering can neither drop nor add rows.
        bool same = CollectSteps([η]).ToHashSet(ReferenceEqualityComparer.Instance)
            .SetEquals(CollectSteps(order));
        return same
            ? order
            : throw new ArgumentException(
                "A reading order must reach exactly the steps of the utilization it reorders.",
                nameof(order));
    }

    private static void Collect(Expr expr, HashSet<StepExpr> visited, List<StepExpr> ordered)
    {
        // A repeated step's subtree is walked again, but adds nothing because its steps are
        // already in visited.
        foreach (var child in expr.Children) Collect(child, visited, ordered);
        // Children are added before their parent, so a step always follows every step it rests on.
        // Matching is by reference: a shared instance prints once, but two equal yet distinct
        // instances both print.
        if (expr is StepExpr step && visited.Add(step))
            ordered.Add(step);
    }

    /// <summary>
    /// A utilization row's derivation. When <paramref name="guardedRatio"/>
    /// differs from the expression's own value, the symbol with that ratio.
    /// Otherwise, when the ratio is a chain of divisions of which at least one
    /// needs widened operands to show the percentage, the chain with those
    /// operands widened; else the expression's derivation with its final
    /// number re-printed as the percentage.
    /// </summary>
    internal static string UtilizationDerivation(Expr η, double guardedRatio)
    {
        // Exact comparison on purpose: any guarded ratio that is not the expression's own value
        // prints as the bare symbol with that ratio, because the stored derivation would lead to a
        // different number.
        if (guardedRatio != η.Evaluate())
            return η.ToSymbol() + " = " + FormatUtilization(guardedRatio);

        string floored = FormatUtilization(guardedRatio);
        if (RatiosEachReproducingThePercentage(η) is var (head, ratios))
        {
            // Each ratio gets its own precision, so each shows exactly what
            // its own operands read.
            var widened = ratios.Select(ratio =>
                ExtraOperandDecimalsToReproduce(ratio, guardedRatio) is { } decimals
                    ? ratio.ToNumericWidened(decimals).Latex : null).ToList();
            // The widened chain is used only when at least one ratio needed widening; otherwise
            // the stored wording below is kept.
            if (widened.Any(w => w is not null))
            {
                // Ratios that needed no widening print at their own precision, so each link shows
                // only as many decimals as it needs.
                string links = string.Join(" = ", ratios.Select(
                    (ratio, i) => widened[i] ?? ratio.ToNumeric()));
                return $"{η.ToSymbol()} = {head.ToSymbol()} = {links} = {floored}";
            }
        }
        // The stored wording with only its number re-printed.
        string derivation = η.ToDerivation();
        // Only the last number is swapped. "η = a/b = 0.853" keeps "η = a/b = " (the index plus
        // the three characters of " = ") and appends the formatted percentage; with no " = " at
        // all, just the percentage is returned.
        int equalsAt = derivation.LastIndexOf(" = ", StringComparison.Ordinal);
        return equalsAt < 0
            ? floored
            : derivation[..(equalsAt + 3)] + floored;
    }

    /// <summary>
    /// The divisions behind a named <paramref name="η"/>: the single division
    /// a percentage display wraps, or each form of an equal-forms chain made
    /// of divisions and nothing else; <c>null</c> for anything else.
    /// </summary>
    private static (Expr Head, IReadOnlyList<Div> Ratios)? RatiosEachReproducingThePercentage(Expr η)
    {
        if (η is not NamedExpr named)
            return null;
        // A percent display wrapping one division yields that division as both the head and the
        // single ratio.
        if (named.Display == RatioDisplay.Percent && named.Inner is Div ratio)
            return (ratio, new[] { ratio });
        // An empty Forms list also passes All, giving no ratios; nothing is then widened and the
        // stored wording is used.
        if (named.Inner is EqualFormsExpr chained
            && chained.Forms.All(form => form is Div))
            return (chained, chained.Forms.Cast<Div>().ToList());
        return null;
    }

    /// <summary>
    /// The extra decimals the operands of <paramref name="ratio"/> need for
    /// its quotient to show the same percentage as <paramref name="η"/>:
    /// the first count that does, else the widest reachable, capped at
    /// <see cref="MaxExtraOperandDecimals"/>; <c>null</c> when
    /// <paramref name="ratio"/> already shows that percentage at its own
    /// precision or cannot be widened at all.
    /// </summary>
    internal static int? ExtraOperandDecimalsToReproduce(Div ratio, double η)
    {
        string floored = FormatUtilization(η);
        // Null covers both cases where widening has nothing to add: the ratio cannot be widened at
        // all, or it already shows the target percentage at its own precision.
        if (ratio.ToNumericWidened(0) is not { } base_ || FormatUtilization(base_.Reads) == floored)
            return null;

        // This keeps the last count that widened. If no count up to the cap matches, the widest
        // one reached is returned; if the first widening already fails, the result is 0.
        int decimals = 0;
        for (int extra = 1; extra <= MaxExtraOperandDecimals; extra++)
        {
            if (ratio.ToNumericWidened(extra) is not { } widened)
                break;
            decimals = extra;
            if (FormatUtilization(widened.Reads) == floored)
                break;
        }
        return decimals;
    }

    internal static string FormatUtilization(double ratio) => Expr.FormatPercent(ratio);
}
