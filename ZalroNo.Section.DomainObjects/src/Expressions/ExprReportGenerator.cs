/*
 * Builds calculation reports from expression trees. It walks each tree to collect the named nodes
 * (Var, NamedExpr and IQuantityVar instances) by reference identity. For every named node it
 * records the named nodes reachable through unnamed intermediate nodes. A depth-first topological
 * sort then puts dependencies first, and each node becomes a CalculationStep. The multi-section
 * overload keeps a set of emitted nodes across sections, so a shared node appears only in the
 * first section that reaches it.
 */
namespace ZalroNo.Section.DomainObjects.Expressions;

public static class ExprReportGenerator
{
    /// <summary>
    /// Generates a calculation report from a single expression tree.
    /// Sub-expressions represented by <see cref="Var"/> or <see cref="NamedExpr"/> are
    /// extracted as separate steps, topologically sorted so each step appears before
    /// any step that references it.
    /// </summary>
    public static CalculationReport Generate(Expr root)
    {
        // Records compare by value, so reference equality is needed: two equal-looking nodes stay
        // separate steps, while one instance reached twice yields one step.
        var namedNodes = new HashSet<Expr>(ReferenceEqualityComparer.Instance);
        // An unnamed root gets no step of its own; only its named descendants are reported.
        CollectNamedNodes(root, namedNodes);

        var dependencies = BuildDependencyGraph(namedNodes);

        var sorted = TopologicalSort(namedNodes, dependencies);

        var steps = sorted.Select(ToCalculationStep).ToList();

        return new CalculationReport(steps);
    }

    /// <summary>
    /// Generates a multi-section calculation report. Each section's expressions are
    /// extracted and topologically sorted independently, but with cross-section reference
    /// awareness: if a named node has already been emitted in a previous section, it is
    /// skipped (treated as an available reference).
    /// </summary>
    public static CalculationReport Generate(
        params (string Title, Expr[] Expressions)[] sections)
    {
        var result = new List<CalculationSection>();
        var alreadyIncluded = new HashSet<Expr>(ReferenceEqualityComparer.Instance);

        foreach (var (title, expressions) in sections)
        {
            var collected = new HashSet<Expr>(ReferenceEqualityComparer.Instance);
            foreach (var expr in expressions)
                CollectNamedNodes(expr, collected);

            // Remove nodes already emitted in previous sections
            var nodes = new HashSet<Expr>(
                collected.Where(n => !alreadyIncluded.Contains(n)),
                ReferenceEqualityComparer.Instance);

            // A section whose named nodes were all emitted earlier is left out of the report
            // entirely.
            if (nodes.Count == 0) continue;

            var dependencies = BuildDependencyGraph(nodes);
            var sorted = TopologicalSort(nodes, dependencies);
            var steps = sorted.Select(ToCalculationStep).ToList();

            result.Add(new CalculationSection(title, steps));

            // Nodes are marked only after the whole section is built, so nodes within the same
            // section are never skipped.
            foreach (var node in nodes)
                alreadyIncluded.Add(node);
        }

        return new CalculationReport(result);
    }

    // ---- Collection ----

    private static void CollectNamedNodes(Expr expr, HashSet<Expr> collected)
    {
        bool isNamed = expr is Var or NamedExpr or IQuantityVar;
        if (isNamed)
        {
            // Add returns false for an instance already seen, and returning here avoids re-walking
            // a shared subtree. Unnamed nodes are not stored, but their children are still walked.
            if (!collected.Add(expr))
                return;
        }

        foreach (var child in expr.Children)
            CollectNamedNodes(child, collected);
    }

    private static Dictionary<Expr, HashSet<Expr>> BuildDependencyGraph(
        HashSet<Expr> namedNodes)
    {
        var graph = new Dictionary<Expr, HashSet<Expr>>(ReferenceEqualityComparer.Instance);

        foreach (var node in namedNodes)
        {
            var deps = new HashSet<Expr>(ReferenceEqualityComparer.Instance);

            foreach (var child in node.Children)
                CollectDirectDependencies(child, namedNodes, deps);

            graph[node] = deps;
        }

        return graph;
    }

    private static void CollectDirectDependencies(
        Expr expr, HashSet<Expr> namedNodes, HashSet<Expr> deps)
    {
        // The walk stops at the first named node, so only direct named dependencies are recorded.
        // Example: for A = (B + (D + 1)) * 2 with B and D named, A depends on B and D.
        bool isNamed = expr is Var or NamedExpr or IQuantityVar;
        if (isNamed)
        {
            // Named nodes outside the set, such as those emitted in an earlier section, add no
            // edge and are treated as already available.
            if (namedNodes.Contains(expr))
                deps.Add(expr);
            return;
        }

        foreach (var child in expr.Children)
            CollectDirectDependencies(child, namedNodes, deps);
    }

    // ---- Topological sort ----

    private static List<Expr> TopologicalSort(
        HashSet<Expr> nodes,
        Dictionary<Expr, HashSet<Expr>> dependencies)
    {
        var result = new List<Expr>();
        var visited = new HashSet<Expr>(ReferenceEqualityComparer.Instance);
        var visiting = new HashSet<Expr>(ReferenceEqualityComparer.Instance);

        foreach (var node in nodes)
            Visit(node, dependencies, visited, visiting, result);

        return result;
    }

    private static void Visit(
        Expr node,
        Dictionary<Expr, HashSet<Expr>> dependencies,
        HashSet<Expr> visited,
        HashSet<Expr> visiting,
        List<Expr> result)
    {
        if (visited.Contains(node))
            return;

        // The visiting set holds the current depth-first path, so meeting one of its nodes again
        // means a cycle.
        if (visiting.Contains(node))
            throw new InvalidOperationException("Circular dependency detected in expression tree");

        visiting.Add(node);

        if (dependencies.TryGetValue(node, out var deps))
        {
            foreach (var dep in deps)
                Visit(dep, dependencies, visited, visiting, result);
        }

        visiting.Remove(node);
        visited.Add(node);
        // Adding in post-order places each node after every dependency it has.
        result.Add(node);
    }

    // ---- Step construction ----

    private static CalculationStep ToCalculationStep(Expr node) => node switch
    {
        Var v => CalculationStep.FromVar(v),
        NamedExpr n => CalculationStep.FromNamedExpr(n),
        IQuantityVar q => new CalculationStep(
            q.Symbol, node),
        _ => throw new InvalidOperationException(
            $"Unexpected node type: {node.GetType().Name}")
    };
}
