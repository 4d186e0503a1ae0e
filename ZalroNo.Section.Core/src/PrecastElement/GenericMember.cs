/*
 * Builds one fixed sample precast hollow-core member from a catalog profile and strand pattern.
 * Create looks up the profile, resolves the strands, derives geometry, concrete and prestressing
 * from that profile, and then wires the six stages with start ages and support layouts taken from
 * the constants. AtAge and Ends are helpers that build stage records and mirrored support pairs.
 * Designation reads the same catalog entry again.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.PrefabCatalog;
using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.PrecastElement;

public static class GenericMember
{
    /// <summary>
    /// Both Create and Designation look this id up in the catalog.
    /// </summary>
    public const string ProfileId = "evvera-hd-f27";
    public const double Length_m = 8.0;
    /// <summary>
    /// All ages are in days, and stage start ages run 0.75, 1, 28, 28 and 60.
    /// </summary>
    public const double TransferAge_days = 0.75;
    public const double StorageAge_days = 1;
    public const double ErectionAge_days = 28;
    public const double FinalShortAge_days = 28;
    public const double FinalLongAge_days = 60.0;
    /// <summary>
    /// Insets are measured from each end, and bearing lengths are in metres.
    /// </summary>
    public const double BedBearing_m = 0.10;
    public const double BearerInset_m = 0.50;
    public const double BearerBearing_m = 0.10;
    public const double FinalSupportInset_m = 0.05;
    public const double FinalBearing_m = 0.08;

    public static StrandPatternRef Strands { get; } = new("F3", "Ø12.5");

    public static PrecastMember Create(Guid id, string name)
    {
        HollowCoreProfile profile = HollowCoreProfileCatalog.Find(ProfileId);
        // A null result means the profile publishes no such pattern, so Create throws rather than
        // build a member without strands.
        StrandPatternPick pattern = StrandPatternPick.Resolve(profile, Strands)
            ?? throw new InvalidOperationException($"{profile.Designation} publishes no {Strands.Rung} under {Strands.AlternativeSymbol}.");
        PrestressingState prestressing = pattern.ApplyTo(PrestressingState.Empty);
        // The with copy keeps the strand-derived transfer basis but replaces its age. The same
        // basis goes to both the section's prestressing and the transfer stage, so the two agree.
        TransferBasis areaFromStrands = prestressing.TransferBasis with { AgeAtTransfer_days = TransferAge_days };
        HollowCoreGeometryState section = HollowCoreProfileResolver.Resolve(profile);
        ConcreteState concrete = new() { Grade = global::ZalroNo.Section.DomainObjects.Materials.StandardMaterials.Concrete.Named(profile.ConcreteGrade) };
        // Inset 0 puts the casting-bed supports at 0 and 8.0 m.
        PrecastSupports ground = Ends(inset_m: 0, new PrecastBearingLength.Stated(BedBearing_m));
        PrecastSupports bearers = Ends(BearerInset_m, new PrecastBearingLength.Stated(BearerBearing_m));
        // Uses the same positions as the bearers, at 0.50 and 7.50 m, but with a Carried bearing
        // length instead of a stated one.
        PrecastSupports checking = Ends(inset_m: BearerInset_m, new PrecastBearingLength.Carried());
        // Supports sit at 0.05 and 7.95 m.
        PrecastSupports final = Ends(FinalSupportInset_m, new PrecastBearingLength.Stated(FinalBearing_m));
        return new PrecastMember
        {
            Id = id,
            Name = name,
            Length_m = Length_m,
            Section = new PrecastSection { Geometry = section, Concrete = concrete, Prestressing = prestressing with { TransferBasis = areaFromStrands } },
            Stages = new PrecastStageChain
            {
                Transfer = new PrecastTransferStage { Basis = areaFromStrands, BasisSetBy = TransferBasisSetBy.Drawing, AgeSetBy = TransferAgeSetBy.AppDefault, Supports = ground },
                Storage = AtAge(StorageAge_days, bearers),
                Transport = PrecastTransport.Checked.OnStorageBearers(checking),
                Erection = AtAge(ErectionAge_days, final),
                FinalShort = AtAge(FinalShortAge_days, Ends(FinalSupportInset_m, new PrecastBearingLength.Carried())),
                FinalLong = AtAge(FinalLongAge_days, Ends(FinalSupportInset_m, new PrecastBearingLength.Carried())),
                DesignWorkingLife = LifeClass.L50
            },
            CreepShrinkage = PrecastCreepShrinkage.NotEntered,
            FinalBearings = PrecastProjectDefaults.FinalBearings,
            FreeEdges = PrecastFreeEdges.NotStated,
            Fire = new PrecastFire.NotRequired(),
            Exposure = PrecastExposure.OfAProfile,
            Loads = [],
            CutBlocks = []
        };
    }

    public static string Designation => HollowCoreProfileCatalog.Find(ProfileId).Designation;


    private static PrecastStageAtAge AtAge(double startAge_days, PrecastSupports supports) =>
        new() { StartAge_days = startAge_days, Supports = supports };
    /// <summary>
    /// The right support mirrors the left about the member's length, at Length_m minus the inset;
    /// for example, inset 0.50 gives 7.50 m.
    /// </summary>
    private static PrecastSupports Ends(double inset_m, PrecastBearingLength bearing) => new()
    {
        Left = new PrecastSupport { X_m = inset_m, BearingLength = bearing },
        Right = new PrecastSupport { X_m = Length_m - inset_m, BearingLength = bearing }
    };
}
