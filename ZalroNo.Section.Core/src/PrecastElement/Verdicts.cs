namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>Which check families a report could not run against.</summary>
public sealed record FamilyGaps(
      bool Shear
    , bool EndZone
    , bool Bending
    , bool Stresses
    , bool Fire
    , bool Detailing )
{
    /// <summary>
    /// All false, so Or with this leaves the other gaps unchanged.
    /// </summary>
    public static FamilyGaps None { get; } = new(false, false, false, false, false, false);

    /// <summary>Shear part, Bending part and Stresses part all run on
    /// <see cref="SectionVerdict.Analysis"/>, which fails as a whole when a section
    /// has no solution, so a report carrying such a verdict covers none of the three
    /// for any of its beams.</summary>
    public static FamilyGaps WhereASectionDidNotSolve { get; } = new(true, false, true, true, false, false);

    /// <summary>
    /// Any value outside the six named families, such as an undefined number cast to the enum,
    /// throws rather than reading as no gap.
    /// </summary>
    public bool Has(DesignCodes.Checks.CheckFamily family) => family switch
    {
          DesignCodes.Checks.CheckFamily.Shear    => Shear
        , DesignCodes.Checks.CheckFamily.EndZone  => EndZone
        , DesignCodes.Checks.CheckFamily.Bending  => Bending
        , DesignCodes.Checks.CheckFamily.Stresses => Stresses
        , DesignCodes.Checks.CheckFamily.Fire     => Fire
        , DesignCodes.Checks.CheckFamily.Detailing=> Detailing
        , _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(family)
    };

    /// <summary>
    /// A family missing in either side stays missing, so the union can be taken in any order;
    /// WhereASectionDidNotSolve.Or(None) still flags Shear, Bending and Stresses.
    /// </summary>
    public FamilyGaps Or(FamilyGaps other) => new(
          Shear     || other.Shear
        , EndZone   || other.EndZone
        , Bending   || other.Bending
        , Stresses  || other.Stresses
        , Fire      || other.Fire
        , Detailing || other.Detailing);
}

/// <summary>Per-family walk-up on <see cref="IOutcome"/>. Everything except
/// <see cref="SectionVerdict.Analysis"/> is shared by many beams, which is
/// why the operation runs on the outcome rather than the verdict.</summary>
public sealed record FamilyAbsences(
      Absence Shear
    , Absence EndZone
    , Absence Bending
    , Absence Stresses
    , Absence Fire
    , Absence Detailing )
{
    /// <summary>
    /// Null means no absence is recorded for that family. NotRunWhere overwrites only the flagged
    /// families with NotRun and passes the others through as they are.
    /// </summary>
    public static FamilyAbsences None { get; } = new(null, null, null, null, null, null);

    /// <summary>Same erasure as <see cref="PerBeamVerdict.NotRunWhere(FamilyGaps)"/>,
    /// one level below. See <see cref="PerBeamVerdict.Shear"/> for why this cannot
    /// be re-keyed on sentiment.</summary>
    public FamilyAbsences NotRunWhere(FamilyGaps gaps) => new(
          gaps.Shear     ? new Absence.NotRun() : Shear
        , gaps.EndZone   ? new Absence.NotRun() : EndZone
        , gaps.Bending   ? new Absence.NotRun() : Bending
        , gaps.Stresses  ? new Absence.NotRun() : Stresses
        , gaps.Fire      ? new Absence.NotRun() : Fire
        , gaps.Detailing ? new Absence.NotRun() : Detailing);
}

/// <summary>Per-family wait on <see cref="ICarrier"/> — keyed by
/// <see cref="AwaitedInput"/> because both an <see cref="Absence.Awaits"/>
/// and an <see cref="AnyVerdict.AwaitsYou"/> widen to it.</summary>
public sealed record FamilyAwaits(
      AwaitedInput Shear
    , AwaitedInput EndZone
    , AwaitedInput Bending
    , AwaitedInput Stresses
    , AwaitedInput Fire
    , AwaitedInput Detailing )
{
    /// <summary>
    /// Null per family means no input is awaited for it.
    /// </summary>
    public static FamilyAwaits None { get; } = new(null, null, null, null, null, null);
}

public sealed record FamilyGroup(
      FamilyReading Reading
    , bool HasGap
    , Absence Absence );
