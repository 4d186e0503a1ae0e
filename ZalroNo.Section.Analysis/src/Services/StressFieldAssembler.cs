using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>
/// The single place a stress-field rule is turned into the mesh, lumped-reinforcement and strand
/// <see cref="ReinforcementStress"/> packets.
/// </summary>
/// <remarks>
/// Each analyser supplies its <see cref="StressFieldRule"/> plus its <c>isCracked</c>/<c>neutralAxisDepth</c>
/// settings; the geometry iteration, the rule application and the packet wrapping happen here.
/// For an uncracked result the mesh packets are evaluated at once; for a cracked result the mesh
/// evaluation is handed to the concrete stress field to be run on demand.
/// </remarks>
public static class StressFieldAssembler
{
    /// <summary>
    /// Evaluate <paramref name="rule"/> on the mesh, lumped-reinforcement and strand geometries.
    /// </summary>
    /// <param name="meshedConcrete">Meshed concrete elements.</param>
    /// <param name="rebar">Lumped mild-steel geometries.</param>
    /// <param name="strands">Lumped strand geometries.</param>
    /// <param name="concreteGeometries">All concrete geometries.</param>
    /// <param name="rule">Material stress-field rule to apply.</param>
    /// <param name="getAnalysisSection">Supplies the analysis section that evaluates a meshed element's vertices.</param>
    /// <param name="isCracked">True for the cracked-section result (mesh evaluated on demand).</param>
    /// <param name="neutralAxisDepth">Neutral-axis depth for the result.</param>
    /// <returns>The concrete stress field and the rebar/strand stress collections.</returns>
    public static StressAnalysisResult Assemble(
        IReadOnlyList<CPGeom> meshedConcrete,
        IReadOnlyList<RebarGeometry> rebar,
        IReadOnlyList<StrandGeometry> strands,
        IReadOnlyCollection<CPGeom> concreteGeometries,
        StressFieldRule rule,
        Func<CPGeom, AnalysisSection> getAnalysisSection,
        bool isCracked,
        Length? neutralAxisDepth = null) =>
        Assemble(
            () => meshedConcrete,
            rebar,
            strands,
            concreteGeometries,
            rule,
            getAnalysisSection,
            isCracked,
            neutralAxisDepth,
            null);

    /// <summary>
    /// Uncracked variant of <see cref="Assemble(IReadOnlyList{CPGeom}, IReadOnlyList{RebarGeometry}, IReadOnlyList{StrandGeometry}, IReadOnlyCollection{CPGeom}, StressFieldRule, Func{CPGeom, AnalysisSection}, bool, Length?)"/>
    /// with the stress-field rule chosen per geometry.
    /// </summary>
    public static StressAnalysisResult AssembleUncrackedPieceByPiece(
        IReadOnlyList<CPGeom> meshedConcrete,
        IReadOnlyList<RebarGeometry> rebar,
        IReadOnlyList<StrandGeometry> strands,
        IReadOnlyCollection<CPGeom> concreteGeometries,
        Func<CPGeom, StressFieldRule> ruleOf,
        Func<CPGeom, AnalysisSection> getAnalysisSection) =>
        Assemble(
            () => meshedConcrete,
            rebar,
            strands,
            concreteGeometries,
            ruleOf,
            getAnalysisSection,
            false,
            null,
            null);

    /// <summary>
    /// Single-rule form of the shared implementation, with the meshed concrete supplied lazily.
    /// </summary>
    internal static StressAnalysisResult Assemble(
        Func<IReadOnlyList<CPGeom>> meshedConcrete,
        IReadOnlyList<RebarGeometry> rebar,
        IReadOnlyList<StrandGeometry> strands,
        IReadOnlyCollection<CPGeom> concreteGeometries,
        StressFieldRule rule,
        Func<CPGeom, AnalysisSection> getAnalysisSection,
        bool isCracked,
        Length? neutralAxisDepth,
        (bool, double)? crackedFastSummary = null) =>
        Assemble(
            meshedConcrete,
            rebar,
            strands,
            concreteGeometries,
            _ => rule,
            getAnalysisSection,
            isCracked,
            neutralAxisDepth,
            crackedFastSummary);

    /// <summary>
    /// Shared implementation. <paramref name="ruleOf"/> selects the stress-field rule per geometry.
    /// </summary>
    internal static StressAnalysisResult Assemble(
        Func<IReadOnlyList<CPGeom>> meshedConcrete,
        IReadOnlyList<RebarGeometry> rebar,
        IReadOnlyList<StrandGeometry> strands,
        IReadOnlyCollection<CPGeom> concreteGeometries,
        Func<CPGeom, StressFieldRule> ruleOf,
        Func<CPGeom, AnalysisSection> getAnalysisSection,
        bool isCracked,
        Length? neutralAxisDepth,
        (bool, double)? crackedFastSummary = null)
    {
        // Counts every assembly, including cracked ones whose mesh may never be evaluated.
        AnalysisWorkScope.CountStressFieldAssembly();

        // Rebar and strand packets are always evaluated immediately, cracked or not. A rule that
        // rejects strands throws here for any non-empty strand list.
        var (rebarPackets, strandPackets) = EvaluateLumped(rebar, strands, ruleOf);

        ConcreteStressField concreteField;
        // An uncracked result evaluates the whole mesh now.
        if (!isCracked)
        {
            var meshPackets = EvaluateMesh();
            // When no element yields any vertex data, an empty uncracked field is used instead of
            // wrapping empty packets.
            concreteField = meshPackets.Exists(p => p.Count > 0)
                ? new ConcreteStressField(meshPackets, concreteGeometries, false)
                : ConcreteStressField.Empty(false);
        }
        else
        {
            // Only the delegate is stored. The mesh list, ruleOf and getAnalysisSection are
            // captured and must stay usable until the field asks for stresses. Each call re-runs
            // the whole evaluation.
            concreteField = ConcreteStressField.Cracked(EvaluateMesh, crackedFastSummary);
        }

        // Empty rebar or strand lists become the Empty() collections rather than wrapping an empty
        // list.
        return new StressAnalysisResult(
            concreteField,
            rebarPackets.Count > 0 ? new ReinforcementStresses(rebarPackets) : ReinforcementStresses.Empty(),
            strandPackets.Count > 0 ? new ReinforcementStresses(strandPackets) : ReinforcementStresses.Empty(),
            neutralAxisDepth);

        // Yields exactly one packet per meshed element, in the order of the supplied list.
        List<MeshStressData> EvaluateMesh()
        {
            // The list is requested only here, so a lazily built mesh is never produced for a
            // cracked field that is never queried.
            var concreteElements = meshedConcrete();
            var packets = new List<MeshStressData>(concreteElements.Count);
            foreach (var concrete in concreteElements)
                packets.Add(getAnalysisSection(concrete).EvaluateVertices(ruleOf(concrete)));
            return packets;
        }
    }

    /// <summary>
    /// Evaluate only the lumped-reinforcement packets (rebar + bonded strand) — the mesh is not
    /// touched.
    /// </summary>
    public static (List<ReinforcementStress> Rebar, List<ReinforcementStress> Strands) EvaluateLumped(
        IReadOnlyList<RebarGeometry> rebar,
        IReadOnlyList<StrandGeometry> strands,
        StressFieldRule rule) => EvaluateLumped(rebar, strands, _ => rule);

    /// <summary>
    /// Each geometry first selects its rule, which is then applied at the centroid with the
    /// geometry's own material.
    /// </summary>
    private static (List<ReinforcementStress> Rebar, List<ReinforcementStress> Strands) EvaluateLumped(
        IReadOnlyList<RebarGeometry> rebar,
        IReadOnlyList<StrandGeometry> strands,
        Func<CPGeom, StressFieldRule> ruleOf)
    {
        var rebarPackets = new List<ReinforcementStress>(rebar.Count);
        foreach (var bar in rebar)
            rebarPackets.Add(new ReinforcementStress(
                bar.Centroid, ruleOf(bar.Geom)(bar.Centroid, bar.Material), bar.Geom));

        // Strand packets are kept separate from rebar so results can distinguish the two.
        var strandPackets = new List<ReinforcementStress>(strands.Count);
        foreach (var strand in strands)
            strandPackets.Add(new ReinforcementStress(
                strand.Centroid, ruleOf(strand.Geom)(strand.Centroid, strand.Material), strand.Geom));

        return (rebarPackets, strandPackets);
    }
}
