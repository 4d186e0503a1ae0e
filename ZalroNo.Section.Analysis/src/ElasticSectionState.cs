/*
 * Models the elastic state of a section as a closed set of three record cases: uncracked, cracked
 * and uniformly stressed. Each case carries the concrete modulus, steel and tendons, plus the
 * geometric properties that case needs, so callers switch on the case type to reach its data.
 */
using System.Collections.Generic;
using UnitsNet;


namespace ZalroNo.Section.Analysis;

public abstract record ElasticSectionState
{
    /// <summary>
    /// The private constructor keeps the hierarchy closed: only the nested records can derive, so a
    /// switch over these three cases covers every possible state.
    /// </summary>
    private ElasticSectionState()
    {
    }

    public sealed record Uncracked (Pressure ConcreteModulus,
                                    IReadOnlyList<SteelAboutTheLine> Steel,
                                    IReadOnlyList<TendonOnTheSection> Tendons,
                                    CompressionFrame Frame,
                                    Length CentroidDepth,
                                    Area NetConcreteArea,
                                    AreaMomentOfInertia ConcreteSecondMomentAboutTheCentroid) : ElasticSectionState;
    
    public sealed record Cracked(Pressure ConcreteModulus,
                                 IReadOnlyList<SteelAboutTheLine> Steel,
                                 IReadOnlyList<TendonOnTheSection> Tendons,
                                 CompressionFrame Frame,
                                 Length DepthOfTheAxialForce,
                                 AreaMomentOfInertia ConcreteSecondMomentAboutTheNeutralAxis,
                                 Volume ConcreteFirstMomentAboutTheNeutralAxis,
                                 IReadOnlyList<SteelOnOneSide> SteelInCompression,
                                 IReadOnlyList<SteelOnOneSide> SteelInTension) : ElasticSectionState
    {
        /// <summary>
        /// Read from the frame rather than stored, so it cannot disagree with Frame.ZeroLineDepth.
        /// </summary>
        public Length NeutralAxisDepth => Frame.ZeroLineDepth;
    }

    public sealed record UniformlyStressed (Pressure ConcreteModulus,
                                            IReadOnlyList<ElasticSteel> Steel,
                                            IReadOnlyList<TendonOnTheSection> Tendons,
                                            Area NetConcreteArea) : ElasticSectionState
    {
    }
}
