using System.Threading;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Identifies the physical or numerical location on the M-N interaction curve
/// where an envelope point was found.
/// </summary>
public abstract record EnvelopeControlPoint
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the set of control
    /// points stays closed.
    /// </summary>
    private EnvelopeControlPoint()
    {
    }

    /// <summary>
    /// A null result means this control point produces no section state by this route. Callers must
    /// handle null.
    /// </summary>
    internal abstract UltimateBendingResults? StateOn(
        ConcreteSection section,
        Angle theta,
        CancellationToken ct);

    /// <summary> Pure compression — N maximum, M = 0. </summary>
    public sealed record PureCompression : EnvelopeControlPoint
    {
        internal override UltimateBendingResults? StateOn(
            ConcreteSection section,
            Angle theta,
            CancellationToken ct) => null;

        /// <summary>
        /// The record has no fields, so every instance compares equal and the shared Instance is
        /// enough.
        /// </summary>
        public static readonly PureCompression Instance = new();

    }

    /// <summary> Balanced failure — εs_t = fyk/EsK exactly. </summary>
    public sealed record Balanced : EnvelopeControlPoint
    {
        internal override UltimateBendingResults? StateOn(
            ConcreteSection section,
            Angle theta,
            CancellationToken ct)
        {
            // The depth is found first from the balanced condition at this angle, then the section
            // actions are solved at that depth.
            return section.UltimateSectionActions(
                section.BalancedDepthAt(theta), theta, ct);
        }

        public static readonly Balanced Instance = new();

    }

    /// <summary> Pure bending — N = 0, maximum M. </summary>
    public sealed record PureBending : EnvelopeControlPoint
    {
        internal override UltimateBendingResults? StateOn(
            ConcreteSection section,
            Angle theta,
            CancellationToken ct)
        {
            // The capacity is solved with axial force fixed at zero.
            return section.UltimateBendingCapacity(
                Force.Zero, theta, ct);
        }

        public static readonly PureBending Instance = new();

    }

    /// <summary>
    /// Tendon decompression — εs_t = 0 for prestressed sections.
    /// Separates decompression from compression-controlled failure at high N.
    /// </summary>
    public sealed record TendonDecompression : EnvelopeControlPoint
    {
        internal override UltimateBendingResults? StateOn(
            ConcreteSection section,
            Angle theta,
            CancellationToken ct)
        {
            var dTarget = section.TendonDecompressionDepthAt(theta);

            // With no decompression depth at this angle, no state can be solved.
            if (dTarget is null)
                return null;

            return section.UltimateSectionActions(dTarget.Value, theta, ct);
        }

        public static readonly TendonDecompression Instance = new();

    }

    /// <summary>
    /// Minimum or maximum N from Hognestad truncation extreme — AS3600 Cl 8.1.4.4.
    /// </summary>
    public sealed record TruncationExtreme : EnvelopeControlPoint
    {
        /// <summary>
        /// Like pure compression, this point is never solved here.
        /// </summary>
        internal override UltimateBendingResults? StateOn(
            ConcreteSection section,
            Angle theta,
            CancellationToken ct) => null;

        public static readonly TruncationExtreme Instance = new();
    }
}
