using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The kind of a precast element. The core derives it from the element's geometry, and each kind
/// states which design inputs it takes.
///
/// <para>
/// There are three kinds: <see cref="HollowCore"/> takes every input except graded bar layers;
/// <see cref="Beam"/> takes only a topping; <see cref="SlabStrip"/> takes only graded bar layers.
/// </para>
/// </summary>
public abstract record PrecastKind
{
    /// <summary>Whether the core fill's dimensions and contents reach the calculation at all.</summary>
    public abstract bool TakesCoreFill { get; }

    /// <summary>Whether the producer's own pattern applies.</summary>
    public abstract bool TakesProducersOwnPattern { get; }

    /// <summary>Whether free edge conditions apply.</summary>
    public abstract bool TakesFreeEdges { get; }

    /// <summary>Whether a topping feeds into the design depth.</summary>
    public abstract bool TakesTopping { get; }

    /// <summary>Whether a strand pattern applies.</summary>
    public abstract bool TakesStrandPattern { get; }

    /// <summary>Whether the box the ends stand in is made of joint concrete at all.</summary>
    public abstract bool LaysJointConcrete { get; }

    /// <summary>
    /// Whether the element carries graded longitudinal bar layers.
    /// <see langword="true"/> only for <see cref="SlabStrip"/>.
    /// </summary>
    public abstract bool TakesBarLayers { get; }

    /// <summary>
    /// Only the three nested kinds can derive, so a switch over them is complete. They hold no
    /// fields, so any two instances of the same kind are equal records.
    /// </summary>
    private PrecastKind()
    {
    }

    /// <summary>Derives the element kind from a state's geometry; any geometry that is neither a
    /// beam nor a slab strip is a hollow-core element.</summary>
    internal static PrecastKind Of(GeometryState geometry) => geometry switch
    {
        RectangularGeometryState or InvertedTGeometryState => new PrecastKind.Beam(),
        SlabStripGeometryState => new PrecastKind.SlabStrip(),
        _ => new PrecastKind.HollowCore(),
    };

    /// <summary>
    /// Also the fallback in Of. Any geometry that Of does not name as a beam or slab strip lands
    /// here and takes these inputs.
    /// </summary>
    public sealed record HollowCore : PrecastKind
    {
        public override bool TakesCoreFill
        {
            get
            {
                return true;
            }
        }
        public override bool TakesProducersOwnPattern
        {
            get
            {
                return true;
            }
        }
        public override bool TakesFreeEdges
        {
            get
            {
                return true;
            }
        }
        public override bool TakesTopping
        {
            get
            {
                return true;
            }
        }
        public override bool TakesStrandPattern
        {
            get
            {
                return true;
            }
        }
        public override bool LaysJointConcrete
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// This is the only input hollow-core elements refuse, because graded bar layers belong to
        /// slab strips alone.
        /// </summary>
        public override bool TakesBarLayers
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Of makes this kind from rectangular and inverted-T geometries.
    /// </summary>
    public sealed record Beam : PrecastKind
    {
        public override bool TakesCoreFill
        {
            get
            {
                return false;
            }
        }
        public override bool TakesProducersOwnPattern
        {
            get
            {
                return false;
            }
        }
        public override bool TakesFreeEdges
        {
            get
            {
                return false;
            }
        }
        public override bool TakesTopping
        {
            get
            {
                // Topping is the one input beams and hollow-core share. Slab strips refuse it.
                return true;
            }
        }
        public override bool TakesStrandPattern
        {
            get
            {
                return false;
            }
        }
        public override bool LaysJointConcrete
        {
            get
            {
                return false;
            }
        }
        public override bool TakesBarLayers
        {
            get
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Of makes this kind from slab-strip geometry. Every flag is false except TakesBarLayers.
    /// </summary>
    public sealed record SlabStrip : PrecastKind
    {
        public override bool TakesCoreFill
        {
            get
            {
                return false;
            }
        }
        public override bool TakesProducersOwnPattern
        {
            get
            {
                return false;
            }
        }
        public override bool TakesFreeEdges
        {
            get
            {
                return false;
            }
        }
        public override bool TakesTopping
        {
            get
            {
                return false;
            }
        }
        public override bool TakesStrandPattern
        {
            get
            {
                return false;
            }
        }
        public override bool LaysJointConcrete
        {
            get
            {
                return false;
            }
        }
        /// <summary>The one kind that takes graded longitudinal layers</summary>
        public override bool TakesBarLayers
        {
            get
            {
                return true;
            }
        }
    }
}
