using System;
using System.Collections.Immutable;
using UnitsNet;
using Expr = ZalroNo.Section.DomainObjects.Expressions.StepExpr;
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength
{
    /// <summary>
    /// The one partition the shear check runs on for one design situation. It holds the tensile
    /// area together with its lever arm expression, so they cannot come from different
    /// situations. Built once per situation; every shear consumer takes this instead of a loose
    /// (A_sl, z) pair.
    /// </summary>
    /// <param name="CompressionAtMaxFibre">
    /// Whether compression sits at the larger fibre position, so the chord runs along the
    /// maximum side.
    /// </param>
    public sealed record ShearTensilePartition(
        Length D, Area A_sl, bool CompressionAtMaxFibre, ShearLeverArmOrigin LeverArmOrigin)
    {
        /// <summary>
        /// The primary constructor leaves PartlyAnchored empty. This overload sets it after
        /// chaining.
        /// </summary>
        public ShearTensilePartition(
            Length D, Area A_sl, bool CompressionAtMaxFibre,
            ShearLeverArmOrigin LeverArmOrigin,
            ImmutableArray<PartlyAnchoredTension> PartlyAnchored)
            : this(D, A_sl, CompressionAtMaxFibre, LeverArmOrigin) =>
            this.PartlyAnchored = PartlyAnchored;

        /// <summary>
        /// The positions the situation does not fully anchor; empty where everything is
        /// developed.
        /// </summary>
        public ImmutableArray<PartlyAnchoredTension> PartlyAnchored { get; } =
            ImmutableArray<PartlyAnchoredTension>.Empty;

        /// <summary>
        /// Whether the governing tension face of this situation is recorded as bare rather than reinforced.
        /// </summary>
        public bool UnreinforcedTensionFace { get; private init; }

        /// <summary>
        /// Whether this situation is recorded as uncracked in bending.
        /// </summary>
        public bool UncrackedInBending { get; private init; }

        /// <summary>This situation's partition with its lever-arm origin replaced.</summary>
        public ShearTensilePartition WithOrigin(ShearLeverArmOrigin origin) =>
            new(D, A_sl, CompressionAtMaxFibre, origin, PartlyAnchored)
            {
                UnreinforcedTensionFace = UnreinforcedTensionFace,
                UncrackedInBending = UncrackedInBending
            };

        /// <summary>
        /// This situation's partition with the governing tension face recorded as bare rather than
        /// reinforced.
        /// </summary>
        internal ShearTensilePartition OnUnreinforcedTensionFace() =>
            this with { UnreinforcedTensionFace = true };

        /// <summary>
        /// This situation's partition with it recorded as uncracked in bending.
        /// </summary>
        internal ShearTensilePartition OnAnUncrackedSection() =>
            this with { UncrackedInBending = true };

        /// <summary>
        /// These get-only properties replace the record's init accessors, so a with-expression
        /// cannot change D, A_sl, the fibre side or the origin.
        /// </summary>
        public Length D { get; } = D;

        public Area A_sl { get; } = A_sl;

        public bool CompressionAtMaxFibre { get; } = CompressionAtMaxFibre;

        /// <summary>
        /// A null origin is rejected at construction, so Z and ZNode can always rely on it.
        /// </summary>
        public ShearLeverArmOrigin LeverArmOrigin { get; } =
            LeverArmOrigin ?? throw new ArgumentNullException(nameof(LeverArmOrigin));

        /// <summary>
        /// The lever-arm expression for this situation, built once and shared by every
        /// consumer. Thread-safe.
        /// </summary>
        public Expr ZNode => _zNode ?? BuildZNode();

        /// <summary>The lever arm <c>z</c>, taken from this situation's lever-arm origin.</summary>
        public Length Z => Length.FromMillimeters(LeverArmOrigin.LeverMm(D));

        /// <summary>
        /// Callers racing here may each build a node, but only the first one stored is returned to
        /// all of them.
        /// </summary>
        private Expr BuildZNode()
        {
            Expr built = LeverArmOrigin.Node(D);
            return System.Threading.Interlocked.CompareExchange(
                ref _zNode, built, null) ?? built;
        }
        /// <summary>
        /// This stays null until ZNode is first read. WithOrigin builds a new instance rather than
        /// using a with-expression, so a node cached for the old origin is never carried over.
        /// </summary>
        private Expr? _zNode;

        /// <summary>
        /// The web band scanned for this situation: the compression-side extreme fibre moved inward by
        /// <c>D − z</c>, the depth the chord takes up.
        /// </summary>
        public ShearWebScanBand WebScanBand(Length minFibre, Length maxFibre)
        {
            // The offset is clamped at zero when z ≥ D, so the band never moves outside the
            // section. For example, D = 500 mm and z = 450 mm give a 50 mm chord.
            Length chord = D > Z ? D - Z : Length.Zero;
            // The band moves inward from the compression side. With the maximum fibre at 600 mm
            // and a 50 mm chord, it starts at 550 mm.
            return CompressionAtMaxFibre
                ? new ShearWebScanBand(maxFibre - chord, CompressionAtMaxFibre)
                : new ShearWebScanBand(minFibre + chord, CompressionAtMaxFibre);
        }
    }
}
