using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DesignCodes.Checks;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Immutable container for the in-memory LoadCombinationState collection.
/// </summary>
public sealed record LoadCombinationsState
{
    /// <summary>
    /// Order matters: NewDesignForce copies the last item's limit state, and ComputeHash folds
    /// items in sequence, so reordering changes the hash. NewDesignForce numbers from the count of
    /// factor-less items, so two such items give "Design Force 3", and names can repeat after a
    /// removal.
    /// </summary>
    public ImmutableList<LoadCombinationState> Items { get; init; } = [];
    public static LoadCombinationsState Empty => new();

    /// <summary>Creates a new "Design Force N" LoadCombinationState with empty factors.</summary>
    public LoadCombinationState NewDesignForce() => new()
    {
        Id = Guid.NewGuid(),
        Name = $"Design Force {Items.Count(lc => lc.Factors.IsEmpty) + 1}",
        LimitState = Items.IsEmpty ? LimitState.ULS : Items[^1].LimitState,
        Factors = ImmutableDictionary<Guid, double>.Empty
    };

    /// <summary>
    /// Duplicate ids are not rejected here.
    /// </summary>
    public LoadCombinationsState AddLoadCombination(LoadCombinationState loadCombination)
        => this with { Items = Items.Add(loadCombination) };

    /// <summary>
    /// Removes every item with this id; an unknown id leaves the list unchanged.
    /// </summary>
    public LoadCombinationsState RemoveLoadCombination(Guid loadCombinationId)
        => this with { Items = Items.RemoveAll(lc => lc.Id == loadCombinationId) };

    public LoadCombinationsState UpdateLoadCombination(LoadCombinationState updatedLoadCombination)
    {
        // Only the first item with a matching id is replaced; an unknown id returns this same
        // state.
        int index = Items.FindIndex(lc => lc.Id == updatedLoadCombination.Id);
        return index < 0 ? this : this with { Items = Items.SetItem(index, updatedLoadCombination) };
    }

    public ImmutableList<LoadCombinationState> GetItemsWithResults(BasicLoadsState basicLoads)
    {
        // ToDictionary throws if two basic loads share an id.
        var basicLoadsDict = basicLoads.Items.ToDictionary(bl => bl.Id);
        return [.. Items.Select(lc => lc.WithCalculatedResults(basicLoadsDict))];
    }

    /// <summary>
    /// Creates a deterministic hash code based on key immutable properties.
    /// </summary>
    public int ComputeHash()
    {
        // HashCode is seeded per process, so the value is only comparable within one run.
        var hash = new HashCode();

        foreach (var lc in Items)
        {
            hash.Add(lc.Id);
            hash.Add(lc.Name);
            hash.Add(lc.LimitState);
            // Stored forces are hashed only when there are no factors; factor-based forces come
            // from basic loads, which this hash does not include.
            if (lc.Factors.IsEmpty)
            {
                hash.Add(lc.N_kN);
                hash.Add(lc.Mx_kNm);
                hash.Add(lc.My_kNm);
                hash.Add(lc.Vx_kN);
                hash.Add(lc.Vy_kN);
                hash.Add(lc.T_kNm);
            }
            else
            {
                foreach (var (basicLoadId, factor) in lc.Factors)
                {
                    hash.Add(basicLoadId);
                    hash.Add(factor);
                }
            }
        }

        return hash.ToHashCode();
    }
}

/// <summary>
/// Immutable record representing a load combination.
/// Combines factored contributions from multiple BasicLoadStates plus calculated results.
/// </summary>
public sealed record LoadCombinationState : IDesignCase
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public required LimitState LimitState { get; init; }

    /// <summary>Maps BasicLoadId → multiplication factor. Used to compute the forces from BasicLoadStates.</summary>
    public ImmutableDictionary<Guid, double> Factors { get; init; } = ImmutableDictionary<Guid, double>.Empty;

    /// <summary>
    /// True when this combination was generated from an envelope.
    /// </summary>
    [JsonIgnore] public bool IsGenerated => GeneratedIdentity is not null;

    /// <summary>
    /// Id of the parent envelope, if any.
    /// </summary>
    public Guid? ParentEnvelopeId { get; init; }

    /// <summary>Identity of a generated combination; null for user-defined combinations.</summary>
    [JsonIgnore] public GeneratedSubCombinationIdentity? GeneratedIdentity { get; init; }

    /// <summary>True when the generating envelope uses a fire combination equation.</summary>
    [JsonIgnore] public bool IsFireCombination
        => GeneratedIdentity?.Envelope.EquationKey is { } equationKey && CombinationEquations.IsFire(equationKey);

    /// <summary>
    /// Where the tensile shift is taken; always at the section.
    /// </summary>
    [JsonIgnore] public TensileShiftSource TensileShift => new TensileShiftSource.AtTheSection(null);

    /// <summary>
    /// True when these forces were entered directly by the user (no factors, not generated).
    /// </summary>
    public bool IsDirectForce => Factors.IsEmpty && !IsGenerated;

    /// <summary>True when these forces are computed from factors and basic loads (not directly editable).</summary>
    public bool IsFactorBased => !Factors.IsEmpty;

    /// <summary>True when the combination has no axial or moment demand.</summary>
    public bool HasNoAxialOrMomentDemand
        => ForceRegime.IsNoDemand(N_kN)
           && ForceRegime.IsNoDemand(Mx_kNm)
           && ForceRegime.IsNoDemand(My_kNm);

    public double N_kN { get; init; }
    public double Mx_kNm { get; init; }
    public double My_kNm { get; init; }
    public double Vx_kN { get; init; }
    public double Vy_kN { get; init; }
    public double T_kNm { get; init; }

    /// <summary>Forces of this combination.</summary>
    public Forces CachedForces => new(N_kN, Mx_kNm, My_kNm, Vx_kN, Vy_kN, T_kNm);

    /// <inheritdoc />
    ZalroNo.Section.DesignCodes.Loads.IForceComponents IDesignCase.Forces => CachedForces;

    /// <summary>
    /// Null factors become an empty map, giving a direct-force combination.
    /// </summary>
    public static LoadCombinationState Create(string name, LimitState limitState, ImmutableDictionary<Guid, double>? factors = null)
        => new()
        {
            Id = Guid.NewGuid(),
            Name = name,
            LimitState = limitState,
            Factors = factors ?? ImmutableDictionary<Guid, double>.Empty
        };

    /// <summary>Creates the default combination.</summary>
    public static LoadCombinationState CreateDefault()
        => Create("Combination 1", LimitState.ULS);

    /// <summary>Evaluates the forces from factors and basic loads. Returns the stored forces if Factors is empty.</summary>
    public Forces Evaluate(IReadOnlyDictionary<Guid, BasicLoadState> basicLoads)
    {
        // Stored values are returned both for direct combinations and for generated ones without
        // factors.
        if (Factors.IsEmpty) return new Forces(N_kN, Mx_kNm, My_kNm, Vx_kN, Vy_kN, T_kNm);

        double n = 0, mx = 0, my = 0, vx = 0, vy = 0, t = 0;
        foreach (var (basicLoadId, factor) in Factors)
        {
            // A factor whose basic load is absent adds nothing instead of failing. Example:
            // factors 1.35 and 1.5 on loads with N of 100 and 40 give N = 135 + 60 = 195 kN.
            if (!basicLoads.TryGetValue(basicLoadId, out var bl)) continue;
            n += bl.N_kN * factor;
            mx += bl.Mx_kNm * factor;
            my += bl.My_kNm * factor;
            vx += bl.Vx_kN * factor;
            vy += bl.Vy_kN * factor;
            t += bl.T_kNm * factor;
        }
        return new Forces(n, mx, my, vx, vy, t);
    }

    /// <summary>Returns a new LoadCombinationState with N/Mx/My/Vx/Vy/T recalculated from Factors and the given basic loads.</summary>
    public LoadCombinationState WithCalculatedResults(IReadOnlyDictionary<Guid, BasicLoadState> basicLoads)
    {
        // Combinations without factors keep their stored forces and the same instance.
        if (Factors.IsEmpty) return this;

        var forces = Evaluate(basicLoads);
        return this with { N_kN = forces.N_kN, Mx_kNm = forces.Mx_kNm, My_kNm = forces.My_kNm,
                           Vx_kN = forces.Vx_kN, Vy_kN = forces.Vy_kN, T_kNm = forces.T_kNm };
    }
}
