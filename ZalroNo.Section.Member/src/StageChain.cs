using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using System;

namespace ZalroNo.Section.Member;

using Records = PerStage<StageRecord>;

/// <summary>
/// The stages of a member, from <see cref="Stage.Transfer">transfer</see> to
/// <see cref="Stage.FinalLong">final long term</see>, each with its record. A stage runs to the start of
/// the one that follows it on the chain. Final long term, the last stage, runs to the end of the
/// structure's <see cref="DesignWorkingLifeClass">design working life</see>. A chain has one
/// <see cref="TransferBasis">basis of concrete transfer strength</see> and counts creep from one
/// transfer age (<see cref="CreepCountedFrom"/>). The <see cref="Stage.Transfer">transfer</see>
/// record states both.
/// </summary>
public sealed record StageChain
{
    // A chain is one basis and creep-start by construction, whose transfer record states both.
    private readonly TransferBasis transferBasis;
    private readonly CreepFromTransferAge creepCountedFrom;

    public TransferBasis TransferBasis => this.transferBasis;
    public CreepFromTransferAge CreepCountedFrom => this.creepCountedFrom;

    /// <summary>A chain whose <see cref="Stage.Transport">transport</see> is not checked.</summary>
    public StageChain(StageRecord.AtTransfer transfer,
      StageRecord.AtAge storage, StageRecord.AtAge erection, StageRecord.AtAge finalShort,
      StageRecord.AtAge finalLong, LifeClass designWorkingLife)
      : this(transfer, storage, erection, finalShort, finalLong, designWorkingLife,
          new TransportCheck.NotChecked())
    {
    }

    /// <summary>
    /// A chain: one stage per entry. This rejects a chain unless each stage starts no earlier than the one
    /// before it, and unless final long term starts within the design working life. Transport starts when
    /// erection does. <paramref name="transport"/> is either
    /// <see cref="TransportCheck.NotChecked">not checked</see>, in which case transport uses storage's
    /// supports, or <see cref="TransportCheck.Checked">checked</see> with its own supports and dynamic
    /// factor.
    /// </summary>
    public StageChain(StageRecord.AtTransfer transfer,
      StageRecord.AtAge storage, StageRecord.AtAge erection, StageRecord.AtAge finalShort,
      StageRecord.AtAge finalLong, LifeClass designWorkingLife, TransportCheck transport)
    {
        System.ArgumentNullException.ThrowIfNull(transport);
        // The private constructor of TransportCheck lets only its two nested records derive from
        // it, so these two arms cover every non-null value. Null is rejected just above, so it
        // fails with an ArgumentNullException rather than inside the switch.
        StageSupports supports = transport switch
        {
            TransportCheck.Checked checked_ => checked_.Supports,
            TransportCheck.NotChecked => storage.Supports
        };

        // Transport's record takes erection's start age, so transport has zero length on the age
        // axis and cannot break the order check below. Its supports are the ones chosen by the
        // switch above.
        Records records = new()
        {
            Transfer = transfer,
            Storage = storage,
            Transport = new StageRecord.AtAge(erection.StartAge_days, supports),
            Erection = erection,
            FinalShort = finalShort,
            FinalLong = finalLong
        };

        this.Records = records;
        this.Transport = transport;
        // The basis and creep start are taken from the transfer record, so the chain and that
        // record always state the same values.
        this.transferBasis = transfer.Basis;
        this.creepCountedFrom = transfer.CreepCountedFrom;

        // Each stage is compared only with the next one on the chain. Equal start ages pass, which
        // lets a stage take zero duration. For example, storage at 7 d followed by erection at 5 d
        // is rejected.
        foreach (Stage stage in Stages.OnTheChain)
        {
            if (Stages.Next(stage) is Stage next && records[next].StartAge_days < records[stage].StartAge_days)
            {
                throw new System.ArgumentException(
                    $"{Stages.Name(next)} cannot start at {records[next].StartAge_days} d, " +
                    $"before {Stages.Name(stage)} at {records[stage].StartAge_days} d: the stages run in a " +
                    "fixed order, and a stage the job lacks takes zero duration.");
            }
        }

        // Final long term runs from its start to the end of the structure's design working life, which is
        // why its end is the chain's end (EndOf), and the life class is on the chain (DesignWorkingLifeClass).
        if (DesignWorkingLife.Age_days(designWorkingLife) < finalLong.StartAge_days)
        {
            // A final long term that starts exactly at the end of the design working life passes,
            // with zero duration.
            throw new System.ArgumentException(
                $"Final long starts at {finalLong.StartAge_days} d, after the " +
                $"{DesignWorkingLife.Years(designWorkingLife)} year design working life ({designWorkingLife}) " +
                "it runs to.");
        }

        this.DesignWorkingLifeClass = designWorkingLife;
    }

    public Records Records { get; }

    /// <summary>The job's transport check: <see cref="TransportCheck.NotChecked">not checked</see>, or
    /// <see cref="TransportCheck.Checked">checked</see> with its supports and dynamic factor.</summary>
    public TransportCheck Transport { get; }

    // Transport is checked only when the chain has a transport check; every other stage always is.
    public bool Checks(Stage stage) => stage switch
    {
        Stage.Transport => this.Transport is TransportCheck.Checked,
        Stage.Transfer or Stage.Storage or Stage.Erection or Stage.FinalShort or Stage.FinalLong => true
    };

    public LifeClass DesignWorkingLifeClass { get; }

    /// <summary>
    /// This also returns transport's record when transport is not checked. Use Checks to tell
    /// whether the stage is checked.
    /// </summary>
    public StageRecord this[Stage stage] => this.Records[stage];


    /// <summary>
    /// Where <paramref name="stage"/> ends: the start of the one after it on the
    /// <see cref="Stages.Next">chain</see>, and, at the chain's end, the end of the structure's
    /// <see cref="DesignWorkingLife">design working life</see>.
    /// </summary>
    public StageEnd EndOf(Stage stage)
        => Stages.Next(stage) is Stage next
            ? new StageEnd.NextStageStarts(this.Records[next].StartAge_days)
            : new StageEnd.DesignWorkingLife(this.DesignWorkingLifeClass,
                DesignWorkingLife.Age_days(this.DesignWorkingLifeClass));
}

/// <summary>
/// Whether the optional stage <see cref="Stage.Transport">transport</see> is checked: either
/// <see cref="NotChecked"/> or <see cref="Checked"/>.
/// </summary>
public abstract record TransportCheck
{
    /// <summary>
    /// A private constructor means only NotChecked and Checked can derive, which the switches in
    /// StageChain rely on.
    /// </summary>
    private TransportCheck()
    {
    }

    /// <summary>No transport check is made. Transport uses storage's supports, and no dynamic factor
    /// is recorded.</summary>
    public sealed record NotChecked : TransportCheck;

    /// <summary>
    /// The transport check is made with the <see cref="Supports">supports</see> the member is held at
    /// and the <b>dynamic factor</b> k_dyn that scales transport's self-weight. The factor must be at
    /// least 1 and below 2.
    /// </summary>
    public sealed record Checked : TransportCheck
    {
        /// <summary>
        /// For example, k_dyn = 1.35 gives 2 − k_dyn = 0.65. A value of 2.0 is rejected because 2 −
        /// k_dyn would be zero.
        /// </summary>
        public Checked(StageSupports supports, double dynamicFactor)
        {
            System.ArgumentNullException.ThrowIfNull(supports);

            // Lies from 1.00 up to below 2.00, so that 2 − k_dyn stays above zero.
            if (!(dynamicFactor is >= 1.0 and < 2.0))
            {
                // NaN fails both comparisons, so it is rejected here too.
                throw new System.ArgumentException(
                  $"Transport's dynamic factor k_dyn lies from 1 up to below 2, so that 2 − k_dyn stays above zero; got {dynamicFactor}.");
            }

            this.Supports = supports;
            this.DynamicFactor = dynamicFactor;
        }

        /// <summary>The supports the member is held at during transport.</summary>
        public StageSupports Supports { get; }

        public double DynamicFactor { get; }
    }
}

/// <summary>
/// Where a stage runs to: the start of the stage after it on
/// its <see cref="Stages.Next">chain</see>, or, at the chain's end, the end of the structure's
/// design working life.
/// </summary>
public abstract record StageEnd
{
    /// <summary>
    /// A private constructor means only NextStageStarts and DesignWorkingLife can derive.
    /// </summary>
    private StageEnd()
    {
    }

    public abstract double Age_days { get; }

    /// <summary>
    /// The next stage starts.
    /// </summary>
    /// <param name="Age_days">the next stage's start age</param>
    public sealed record NextStageStarts(double Age_days) : StageEnd
    {
        /// <summary>
        /// The positional parameter implements the abstract Age_days, so every StageEnd has an age
        /// in days.
        /// </summary>
        public override double Age_days { get; } = Age_days;
    }

    /// <summary>
    /// The design working life ends.
    /// </summary>
    /// <param name="LifeClass">the structure's design working life class, on its <see cref="StageChain">chain</see></param>
    /// <param name="Age_days">the design working life's end age, in days</param>
    public sealed record DesignWorkingLife(LifeClass LifeClass, double Age_days) : StageEnd
    {
        public override double Age_days { get; } = Age_days;
    }
}

/// <summary>
/// One partial factor applied to a load.
/// </summary>
/// <param name="LoadId">the load it applies to</param>
/// <param name="Factor">the partial factor applied</param>
/// <param name="IsInferior">true for the inferior (γ_inf) factor, false for the superior one</param>
public sealed record AppliedFactor(System.Guid LoadId, double Factor, bool IsInferior);
