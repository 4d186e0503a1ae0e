using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

namespace ZalroNo.Section.Core.Models.DesignChecks.Restraint;

/// <summary>
/// Restraint setup the member sits in.
/// <para>
/// JSON shape: the discriminator is the record kind declared below.
/// </para>
/// </summary>
[System.Text.Json.Serialization.JsonDerivedType(typeof(None), "none")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(EdgeRestrained), "edgeRestrained")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(EndRestrained), "endRestrained")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(EdgeAndEndRestrained), "edgeAndEndRestrained")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(InternallyRestrained), "internallyRestrained")]
public abstract record RestraintCondition
{
    /// <summary>
    /// The private constructor means only the records nested here can derive, so the
    /// JsonDerivedType list above covers every kind that can be serialised.
    /// </summary>
    private RestraintCondition() { }

    /// <summary>
    /// Records compare by value, so any new None() equals Default.
    /// </summary>
    public static readonly RestraintCondition Default = new None();

    public sealed record None : RestraintCondition;

    public abstract record Restrained : RestraintCondition
    {
        private protected Restrained() { }

        /// <summary>
        /// Applies when JSON omits the age.
        /// </summary>
        public double EarlyAgeCrackingAge_days { get; init; } = 3.0;

        /// <summary>Placing initial temperature T1.</summary>
        public double? T1_degC { get; init; }

        [System.Text.Json.Serialization.JsonIgnore]
        public abstract EndFactors? EndMechanismFactors { get; }

        /// <summary>
        /// True only where an end mechanism exists: EndRestrained and EdgeAndEndRestrained.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public bool IncludesEndMechanism => EndMechanismFactors is not null;

        [System.Text.Json.Serialization.JsonIgnore]
        public abstract RestraintMethodology Methodology { get; }
    }

    /// <summary>Shared base for Edge-carrying variants (<see cref="EdgeRestrained"/>, <see cref="EdgeAndEndRestrained"/>) — both carry an edge mechanism whose methodology drives <see cref="Methodology"/>.</summary>
    public abstract record EdgeMechanism : Restrained
    {
        private protected EdgeMechanism() { }

        /// <summary>
        /// Defaults to an EN edge, so a new edge variant starts on the EN methodology.
        /// </summary>
        public EdgeFactors Edge { get; init; } = new EdgeFactors.EnEdge();

        /// <summary>
        /// Sealed so both edge variants always take their methodology from Edge, and switching Edge
        /// between EN and CIRIA changes it.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public sealed override RestraintMethodology Methodology => Edge.Methodology;

        /// <summary>Opposite-end initial temperature T2.</summary>
        public double? T2_degC { get; init; }

        /// <summary>
        /// Cached edge snapshot. Not serialised.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public EdgeFactors? StashedEdge { get; init; }
    }

    /// <summary>
    /// Edge restrained only. End mechanism slot is null.
    /// </summary>
    public sealed record EdgeRestrained : EdgeMechanism
    {
        [System.Text.Json.Serialization.JsonIgnore]
        public override EndFactors? EndMechanismFactors => null;
    }

    /// <summary>
    /// Edge AND end mechanism active. End-mechanism slot
    /// resolves to CIRIA/EN based on the Edge's methodology.
    /// </summary>
    public sealed record EdgeAndEndRestrained : EdgeMechanism
    {
        // For CIRIA, the member-end aggregate matches the edge aggregate.
        // Otherwise an EN end is used.
        [System.Text.Json.Serialization.JsonIgnore]
        public override EndFactors? EndMechanismFactors => Edge is EdgeFactors.CiriaEdge ciria
            ? new EndFactors.CiriaEnd { Aggregate = ciria.Aggregate }
            : new EndFactors.EnEnd();
    }

    /// <summary>
    /// End restrained only. Methodology follows the <see cref="End"/> slot.
    /// <see cref="StashedEnd"/> caches an End snapshot and is not serialised.
    /// </summary>
    public sealed record EndRestrained : Restrained
    {
        /// <summary>
        /// Setting End here gives an EN end when JSON omits it; an init value from JSON or an
        /// object initializer replaces it.
        /// </summary>
        public EndRestrained()
        {
            End = new EndFactors.EnEnd();
        }

        public EndFactors End { get; init; }

        /// <summary>Sibling stash mirroring <see cref="EdgeMechanism.StashedEdge"/>.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public EndFactors? StashedEnd { get; init; }

        /// <summary>
        /// The End slot is itself the end mechanism, so IncludesEndMechanism is true.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public override EndFactors? EndMechanismFactors => End;

        [System.Text.Json.Serialization.JsonIgnore]
        public override RestraintMethodology Methodology => End.Methodology;
    }

    /// <summary>
    /// Internal restraint. Carries the CIRIA internal factors; no end mechanism.
    /// Always CIRIA-only — Methodology pinned to <see cref="RestraintMethodology.CiriaC766"/>.
    /// </summary>
    public sealed record InternallyRestrained : Restrained
    {
        /// <summary>
        /// Gives default CIRIA internal factors when JSON omits Internal.
        /// </summary>
        public InternallyRestrained()
        {
            Internal = new CiriaInternal { DeltaT_degC = null };
        }

        public CiriaInternal Internal { get; init; }

        [System.Text.Json.Serialization.JsonIgnore]
        public override EndFactors? EndMechanismFactors => null;

        /// <summary>
        /// Fixed regardless of the Internal values.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766;
    }
}
