using System.Collections.Immutable;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.DomainObjects.LoadCases;
using LimitState = ZalroNo.Section.DomainObjects.LoadCases.LimitState;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One section design-room browser row per <see cref="EnvelopeCombination"/> with its
/// expansion outcome inline — the projection type for <c>GeneratedCombinationBrowser</c>.
/// Consumers read <c>Name</c>, <c>LimitState</c>, <c>Formula</c>, <c>FactorPairs</c>,
/// <c>SubCombinationCount</c>, plus the per-load-case display pack <see cref="LoadEntries"/>.
/// A durable read-model record whose equality covers the envelope, the generator order, the
/// expansion and the load entries (compared item by item).
/// </summary>
public sealed record EnvelopeCombinationRow
{
    /// <summary>The envelope this row is a display of — the single authored record behind the row's projected columns.</summary>
    public required EnvelopeCombination Envelope { get; init; }

    /// <summary>The inline expansion outcome.</summary>
    public required CombinationExpansion Expansion { get; init; }

    /// <summary>The sub-combinations when the expansion succeeded; empty for an Infeasible envelope.</summary>
    public ImmutableList<GeneratedSubCombination> SubCombinations =>
        Expansion.Match(
            expanded: static (subs, _) => subs,
            notExpanded: static (_, _) => ImmutableList<GeneratedSubCombination>.Empty);

    /// <summary>The min/max-force range when the expansion succeeded; <c>null</c> for an Infeasible envelope.</summary>
    public CombinationForceRange? Range => Expansion.Match<CombinationForceRange?>(
        expanded: static (_, range) => range,
        notExpanded: static (_, _) => null);

    /// <summary>The per-basic-load rows, in <see cref="CanonicalLoadOrder"/>.</summary>
    public required ImmutableList<CombinationLoadEntry> LoadEntries { get; init; }

    /// <summary>The safety-class display disclosure, resolved by the caller from the project's <c>K_FI*</c> choice.</summary>
    public required SafetyClassDisclosure SafetyClass { get; init; }

    /// <summary>The generator's emission position (0-based) — the browser's default display order.</summary>
    public int GeneratorOrder { get; init; }

    /// <summary>
    /// These columns read through to Envelope on every access. Expansion and LoadEntries, by
    /// contrast, are stored, so replacing only Envelope through `with` leaves them describing the
    /// old envelope.
    /// </summary>
    public GeneratedCombinationIdentity? Identity => Envelope.Identity;

    public Guid Id => Envelope.Id;

    public string Name => Envelope.Name;

    public LimitState LimitState => Envelope.LimitState;

    public string Formula => Envelope.Formula;

    /// <summary>
    /// The keys are basic-load ids. They also select and order the rows in LoadEntries.
    /// </summary>
    public ImmutableDictionary<Guid, LoadFactorPair> FactorPairs => Envelope.FactorPairs;

    /// <summary>
    /// Zero for an Infeasible envelope, because SubCombinations is then empty.
    /// </summary>
    public int SubCombinationCount => SubCombinations.Count;

    /// <summary>Projects one envelope's current record together with its expansion; <c>null</c> when the envelope yields no expansion.</summary>
    /// <param name="envelope">The authored envelope.</param>
    /// <param name="basicLoads">The section's basic loads keyed by <c>Id</c> — the load ordering, the per-load variable resolution, and the names and forces come from here.</param>
    /// <param name="nationalAnnex">The project's national annex — each variable load's <c>ψ</c> is resolved from its <c>LoadAction</c> against it.</param>
    /// <param name="safetyClass">The project's <c>K_FI*</c> safety-class disclosure.</param>
    public static EnvelopeCombinationRow? For(
        EnvelopeCombination envelope,
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads,
        IEurocode2NationalAnnex nationalAnnex,
        SafetyClassDisclosure safetyClass)
    {
        // A null expansion means the envelope yields no row at all. An Infeasible expansion still
        // produces a row, with empty SubCombinations and a null Range.
        var expansion = envelope.ExpandSubCombinations(basicLoads);
        if (expansion is null)
        {
            return null;
        }

        // Load entries, including each variable load's ψ resolution, are built only after the
        // envelope is known to produce a row.
        var loadEntries = BuildLoadEntries(envelope, basicLoads, nationalAnnex);
        // GeneratorOrder is not set here, so every row built by For starts at 0. Since
        // GeneratorOrder takes part in equality, the caller must assign the real position (for
        // example with a `with` expression) before comparing rows.
        return new EnvelopeCombinationRow
        {
            Envelope = envelope,
            Expansion = expansion,
            LoadEntries = loadEntries,
            SafetyClass = safetyClass,
        };
    }

    // Every factor key of the envelope is expected to be a live basic-load id, so the lookup
    // below is total. The order of the entries comes from CanonicalLoadOrder.
    private static ImmutableList<CombinationLoadEntry> BuildLoadEntries(
        EnvelopeCombination envelope,
        IReadOnlyDictionary<Guid, BasicLoadState> basicLoads,
        IEurocode2NationalAnnex nationalAnnex) =>
        ImmutableList.Create(
            [
                .. CanonicalLoadOrder
                    .SortExisting(envelope.FactorPairs.Keys, basicLoads)
                    .Select(id =>
                    {
                        // The indexer throws KeyNotFoundException for an absent id, so this
                        // depends on the ordered ids all being keys of basicLoads. The later
                        // FactorPairs[id] lookup always hits, because the ids are drawn from
                        // FactorPairs.Keys.
                        var basicLoad = basicLoads[id];
                        // Psi carries a ψ triple only when the load is variable. For a permanent
                        // load it stays null rather than holding zeros.
                        return new CombinationLoadEntry
                        {
                            LoadId = id,
                            Name = basicLoad.Name,
                            Action = basicLoad.Action,
                            // ψ only for variable loads, resolved from the load action against the
                            // project NA; null for permanent loads.
                            Psi = basicLoad.IsVariableLoad
                                ? LoadActionPsiResolver.Resolve(basicLoad.Action, nationalAnnex)
                                : default(ValueTuple<double, double, double>?),
                            Factors = envelope.FactorPairs[id],
                            N_kN = basicLoad.N_kN,
                            Mx_kNm = basicLoad.Mx_kNm,
                            My_kNm = basicLoad.My_kNm,
                            Vx_kN = basicLoad.Vx_kN,
                            Vy_kN = basicLoad.Vy_kN,
                            T_kNm = basicLoad.T_kNm,
                        };
                    }),
            ]);

    /// <summary>
    /// The expansion's sub-combinations as load-combination states, each keeping the generator's
    /// id, name, limit state, resolved factors, identity and forces, with this row's <see cref="Id"/>
    /// as its parent envelope.
    /// </summary>
    /// <returns>One state per sub-combination, in expansion order; empty for an Infeasible envelope.</returns>
    public ImmutableList<LoadCombinationState> ToLoadCombinationStates() =>
        ImmutableList.Create(
            [
                .. SubCombinations.Select(sc => new LoadCombinationState
                {
                    Id = sc.Id,
                    Name = sc.Name,
                    LimitState = sc.LimitState,
                    Factors = sc.ResolvedFactors,
                    GeneratedIdentity = sc.Identity,
                    ParentEnvelopeId = Id,
                    N_kN = sc.N_kN,
                    Mx_kNm = sc.Mx_kNm,
                    My_kNm = sc.My_kNm,
                    Vx_kN = sc.Vx_kN,
                    Vy_kN = sc.Vy_kN,
                    T_kNm = sc.T_kNm,
                }),
            ]);

    /// <inheritdoc />
    public bool Equals(EnvelopeCombinationRow? other) =>
        other is not null &&
        Envelope == other.Envelope &&
        GeneratorOrder == other.GeneratorOrder &&
        Expansion == other.Expansion &&
        LoadEntries.SequenceEqual(other.LoadEntries);

    // Hashes the same members Equals compares, the load entries item by item.
    /// <inheritdoc />
    public override int GetHashCode()
    {
        // SafetyClass is left out of both Equals and this hash. Two rows that differ only in
        // safety class therefore compare equal and hash alike.
        var hash = new HashCode();
        hash.Add(Envelope);
        hash.Add(GeneratorOrder);
        hash.Add(Expansion);
        // Entries are hashed in list order, matching the order-sensitive SequenceEqual in Equals.
        // The same entries in another order give a different row.
        foreach (var entry in LoadEntries)
        {
            hash.Add(entry);
        }

        return hash.ToHashCode();
    }
}

/// <summary>One hover card line — mirrors the member-browser hover contract,
/// section-local (see <see cref="EnvelopeHoverCard"/>).</summary>
public sealed record EnvelopeHoverRow(
    string Label,
    string Value,
    string Unit = "",
    string Note = "",
    UtilizationBand? Band = null);

/// <summary>
/// One cell's assembled hover content: a bolded heading and label/value lines. Section-local
/// mirror of the member-browser <c>CsHoverCardContent</c>.
/// </summary>
public sealed record EnvelopeHoverCard(string Heading, IReadOnlyList<EnvelopeHoverRow> Rows);
