using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// A temporary support along the member's body, and the span a stage's beam rests on.
/// </summary>
public sealed record Support
{
    /// <param name="x_m">Its position along the member's body, in metres.</param>
    /// <param name="bearingLength_m">The length of its bearing, centred on it — the extent it asks the slab over.</param>
    public Support(double x_m, double bearingLength_m)
    {
        // A NaN or infinite position is rejected here, so every support position a stage works
        // with is a real number.
        if (!double.IsFinite(x_m))
            throw new ArgumentException($"A support needs a finite position along the slab; got {x_m} m.");
        // The negated comparison also fails for NaN, which a plain "<= 0" test would let through;
        // infinity is caught by the finiteness test.
        if (!(bearingLength_m > 0d) || !double.IsFinite(bearingLength_m))
            throw new ArgumentException($"A support needs a bearing length above zero; got {bearingLength_m} m.");
        X_m = x_m;
        BearingLength_m = bearingLength_m;
    }

    /// <summary>
    /// Get-only, so a with-expression cannot set it and every Support keeps the values its
    /// constructor checked.
    /// </summary>
    public double X_m { get; }

    public double BearingLength_m { get; }
}

/// <summary>
/// The two supports a stage's beam rests on — two, because a tributary width of a continuous strip is a supported beam
/// spanning from support to support.
/// </summary>
public sealed record StageSupports
{
    public Support Left { get; }

    public Support Right { get; }

    /// <summary>
    /// A new TwoSupports is built on each read from the two positions alone; the bearing lengths do
    /// not reach it.
    /// </summary>
    public Statics.TwoSupports Statics => new Statics.TwoSupports(Left.X_m, Right.X_m);

    /// <summary>
    /// The face of the left support along the member — beyond it the beam is unsupported, and the whole distributed load
    /// reaches the face measured over the span rather than over the edge.
    /// </summary>
    public double LeftInnerFace_m => Left.X_m + Left.BearingLength_m / 2d;

    /// <summary>
    /// The face of the right support along the member.
    /// </summary>
    public double RightInnerFace_m => Right.X_m - Right.BearingLength_m / 2d;

    /// <param name="left">The support on the left.</param>
    /// <param name="right">The support on the right; must sit beyond the left one.</param>
    public StageSupports(Support left, Support right)
    {
        // Also rejects two supports at the same point, so a stage's span between support centres
        // is always longer than zero.
        if (!(right.X_m > left.X_m))
            throw new ArgumentException(
                $"A stage's right support must sit beyond its left one; got {left.X_m} m and {right.X_m} m.");
        Left = left;
        Right = right;
    }
}

/// <summary>
/// One stage as the caller sees it: where its beam rests, and when it starts
/// (<see cref="StageExecutor.Run"/>).
/// </summary>
public abstract record StageRecord
{
    /// <summary>
    /// Private, so the only kinds of stage are the two nested records below.
    /// </summary>
    private StageRecord(StageSupports supports)
    {
        Supports = supports;
    }

    public StageSupports Supports { get; }

    /// <summary>
    /// When the stage starts, in days of the concrete's age: the age at the transfer it runs from, for a stage that carries a
    /// prestress transfer, the stated age everywhere else.
    /// </summary>
    public abstract double StartAge_days { get; }

    /// <summary>
    /// Whether the temporary support this stage runs from nails down the member's rotation at that end.
    /// </summary>
    public bool HeldAgainstRotation { get; init; }

    /// <summary>
    /// A stage that puts a prestressed member's tendons in at a transfer: the tendons settle at the basis's own age.
    /// </summary>
    public sealed record AtTransfer : StageRecord
    {
        public AtTransfer(TransferBasis basis, StageSupports supports) : base(supports)
        {
            Basis = basis;
        }

        public TransferBasis Basis { get; }

        /// <summary>
        /// What the creep counts under the transferred tendon stress, from the transfer or from full maturity — the note's
        /// conservative own-weight evaluation at 5.3.4.2 is the full-maturity one, and the build sequence's first stage is
        /// where it is decided, so only a stage that carries the transfer can say otherwise.
        /// </summary>
        public CreepFromTransferAge CreepCountedFrom { get; init; } = CreepFromTransferAge.MaturedAge;

        /// <summary>
        /// Follows the basis, so this age is not checked here the way the stated age of AtAge is.
        /// </summary>
        public override double StartAge_days => Basis.AgeAtTransfer_days;
    }

    /// <summary>
    /// A stage without a prestress transfer — the structure as built, or a temporary support still in place.
    /// </summary>
    public sealed record AtAge : StageRecord
    {
        public AtAge(double startAge_days, StageSupports supports) : base(supports)
        {
            // The pattern rejects zero, negatives and NaN, since NaN matches no relational
            // pattern; the finiteness test then rejects positive infinity.
            StartAge_days = startAge_days is > 0 and var d && double.IsFinite(d) ? d
                : throw new ArgumentException($"A stage needs a start age above zero; got {startAge_days} d.");
        }

        public override double StartAge_days { get; }
    }
}
