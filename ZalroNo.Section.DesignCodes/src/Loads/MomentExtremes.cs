using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
///     The "Here" moment and its bounding extremes over the member at the section.
/// </summary>
public sealed record MomentExtremes(Torque Here, Torque Sagging, Torque Hogging)
{
    /// <summary>
    ///     The sagging reading where the moment here is positive and the negated hogging one where it is not; zero where
    ///     the moment here does not bend.
    /// </summary>
    public Torque InTheSenseAtTheSection =>
        ForceRegime.Bends(Here.KilonewtonMeters)
            ? Here > Torque.Zero ? Sagging : -Hogging
            : Torque.Zero;

    /// <summary>
    ///     The larger in magnitude of the sagging and hogging moments; <see cref="Here" /> where the two are equal in
    ///     magnitude.
    /// </summary>
    public Torque TensionChordMoment =>
        Math.Abs(Sagging.NewtonMeters) > Math.Abs(Hogging.NewtonMeters)
            ? Sagging
            : Math.Abs(Hogging.NewtonMeters) > Math.Abs(Sagging.NewtonMeters)
                ? Hogging
                : Here;
}

/// <summary>
///     The ultimate-limit-state design actions at a section: axial force, bending moments, shears and torsion, together
///     with the minimum eccentricity floor that raised the moments, the mirrored alternate arms it brings and the shift of
///     the longitudinal tensile force.
/// </summary>
public sealed record UlsDesignActions
{
    /// <summary>
    ///     The relative margin by which an arm's utilization must exceed the governing one's before it replaces it in
    ///     <see cref="GoverningArm" />.
    /// </summary>
    internal const double MirroredArmRelativeTolerance = 1e-9;

    /// <summary>The design axial force (positive: tension).</summary>
    public Force N { get; }

    /// <summary>The design bending moment about the section's x axis (Mx).</summary>
    public Torque Mx { get; }

    /// <summary>The design bending moment about the section's y axis (My).</summary>
    public Torque My { get; }

    /// <summary>The design shear along the section's x axis (Vx).</summary>
    public Force Vx { get; }

    /// <summary>The design shear along the section's y axis (Vy).</summary>
    public Force Vy { get; }

    /// <summary>The design torsion (Mz).</summary>
    public Torque T { get; }

    /// <summary>
    ///     An eccentricity floor that raised this pair's moments (see <see cref="MinimumEccentricityApplication" />), which
    ///     a reader of the pair lists beside the section; <c>null</c> where nothing raised them.
    /// </summary>
    public MinimumEccentricityApplication? EccentricityFloor { get; }

    /// <summary>
    ///     The mirrored arms a combination that reverses a member's end forces means (see <see cref="AlternateArms" />).
    /// </summary>
    public AlternateArms Alternates { get; }

    // Cached as an array rather than enumerated anew, and built only on first use.
    private UlsDesignActions[]? _arms;

    /// <summary>
    ///     Every arm a design of this pair has to hold: its own, and the mirrored ones it carries. A design is one where
    ///     each of them does, and governance among the lot is over the arms (see <see cref="GoverningArm" />).
    /// </summary>
    public IEnumerable<UlsDesignActions> Arms =>
        _arms ??=
            Alternates.IsEmpty
                ? [this]
                : [WithoutAlternates(), .. Alternates];

    /// <summary>
    /// Compares every component together with the floor, alternates, shift and shift source, but
    /// never the cached arms array, so equality is the same whether or not Arms has been read.
    /// </summary>
    public bool Equals(UlsDesignActions? other) =>
        ReferenceEquals(this, other) ||

        other is not null && N.Equals(other.N) && Mx.Equals(other.Mx) && My.Equals(other.My) && Vx.Equals(other.Vx) &&
        Vy.Equals(other.Vy) && T.Equals(other.T) && Equals(EccentricityFloor, other.EccentricityFloor) &&
        Equals(Alternates, other.Alternates) && Equals(TensileShift, other.TensileShift) &&
        Equals(ShiftSource, other.ShiftSource);

    /// <summary>
    /// HashCode.Combine takes at most eight values, so the last three are combined first and passed
    /// as the eighth. Like Equals, it leaves out the arms cache.
    /// </summary>
    public override int GetHashCode() =>
        HashCode.Combine(N, Mx, My, Vx, Vy, T, EccentricityFloor,
            HashCode.Combine(Alternates, TensileShift, ShiftSource));

    /// <summary>
    ///     The arm of highest utilization among this pair's arms, or this pair where it carries no alternates. A later arm
    ///     replaces the governing one only where its utilization exceeds it by more than
    ///     <see cref="MirroredArmRelativeTolerance" />, so of arms that agree the earlier one governs.
    /// </summary>
    public UlsDesignActions GoverningArm(Func<UlsDesignActions, double> utilizationOf)
    {
        // Returns this very instance without calling utilizationOf.
        if (Alternates.IsEmpty)
            return this;

        // Aggregate has no seed and would throw on an empty sequence, but here Arms holds this
        // pair plus at least one alternate. A later arm replaces the governing one only above the
        // tolerance: against a governing 0.80 it needs more than 0.8000000008. Ties therefore
        // leave the bare own arm, which comes first, governing.
        return Arms.Select(arm => (arm, uc: utilizationOf(arm)))
            .Aggregate((governing, next) => next.uc > governing.uc * (1 + MirroredArmRelativeTolerance) ? next : governing).arm;
    }

    /// <summary>
    ///     The arm this pair is in the given sense, reading the <see cref="MinimumEccentricityApplication.Sense">sense of
    ///     the moments the floor raised</see> rather than the sense a moment is in: a pair the floor left alone raised
    ///     nothing, and names no arm.
    /// </summary>
    public UlsDesignActions? ArmIn(MinimumMomentSense sense) =>
        Arms.FirstOrDefault(arm => arm.EccentricityFloor?.Sense == sense);

    /// <summary>The longitudinal tensile force resultant's shift along the member at this section (<see cref="TensileForceShift" />).</summary>
    public TensileForceShift? TensileShift { get; }

    /// <summary>Where the shear stresses behind <see cref="TensileShift" />'s resultant were read (<see cref="TensileShiftSource" />).</summary>
    public TensileShiftSource ShiftSource { get; }

    /// <summary>Whether the shear in one axis component (<see cref="Vx" /> or <see cref="Vy" />) reads as something rather than nothing.</summary>
    public bool CarriesShear(ShearAxis axis) => ShearDemands.Carries(
        axis switch
        {
            ShearAxis.Vy => Vy,
            ShearAxis.Vx => Vx
        });

    /// <summary>Whether either shear component reads as something rather than nothing.</summary>
    public bool CarriesShear() => CarriesShear(ShearAxis.Vy) || CarriesShear(ShearAxis.Vx);

    /// <summary>Whether the torsion reads as something rather than nothing.</summary>
    public bool CarriesTorsion() => TorsionDemand.Carries(T);

    /// <summary>
    /// Private, so every pair comes from the factories and transforms here. A null alternates
    /// argument becomes AlternateArms.None, which keeps Alternates from ever being null.
    /// </summary>
    private UlsDesignActions(
        Force n,
        Torque mx,
        Torque my,
        Force vx,
        Force vy,
        Torque t,
        TensileShiftSource shiftSource,
        MinimumEccentricityApplication? eccentricityFloor = null,
        AlternateArms? alternates = null,
        TensileForceShift? tensileShift = null)
    {
        N = n;
        Mx = mx;
        My = my;
        Vx = vx;
        Vy = vy;
        T = t;
        ShiftSource = shiftSource;
        EccentricityFloor = eccentricityFloor;
        Alternates = alternates ?? AlternateArms.None;
        TensileShift = tensileShift;
    }

    /// <summary>These actions without their alternate arms.</summary>
    internal UlsDesignActions WithoutAlternates() =>
        Alternates.IsEmpty
            ? this
            : new UlsDesignActions(N, Mx, My, Vx, Vy, T, ShiftSource, EccentricityFloor, null, TensileShift);

    /// <summary>
    ///     These actions with the moment's tensile shift recorded (<see cref="TensileForceShift" />), its length queried
    ///     per arm through <paramref name="shiftLengthOf" />. Each alternate shifts by its own bending, and the pair is
    ///     left unshifted where its moment does not bend.
    /// </summary>
    internal UlsDesignActions WithTensileShift(Func<UlsDesignActions, StepExpr> shiftLengthOf)
    {
        // Bending is judged on Mx in kilonewton metres. In this branch the pair keeps whatever
        // TensileShift it already carries and only its alternates are shifted.
        if (!ForceRegime.Bends(Mx.KilonewtonMeters))
        {
            // A moment that does not bend shifts nothing; its mirrored arms still shift by their own bending.
            return Alternates.IsEmpty
                ? this
                : new UlsDesignActions(
                    N, Mx, My, Vx, Vy, T, ShiftSource, EccentricityFloor, Alternates.Select(arm => arm.WithTensileShift(shiftLengthOf)),
                    TensileShift);
        }

        // The length is queried once for this arm. Each alternate queries its own length in its
        // recursive call.
        var length = shiftLengthOf(this);

        // Along the member, the shear is the largest magnitude within a window of the shift
        // length, with that length read as millimetres. At the section, Vy is used as it stands.
        var shift = ShiftSource switch
        {
            TensileShiftSource.AtTheSection => (TensileForceShift)new TensileForceShift.ByShear(Mx, Vy, length),

            TensileShiftSource.AlongTheMember shearing => new TensileForceShift.AlongTheMember(
                Mx,
                shearing.Window.LargestMagnitudeWithin(Length.FromMillimeters(length.Evaluate())), length)
        };

        // The added amount goes on in the sense of Mx, so a positive Added grows the magnitude
        // either way: Mx −120 kN·m with Added 15 kN·m gives −135 kN·m. The shift itself is kept so
        // WithoutTensileShift can restore its Bare moment.
        return new UlsDesignActions(
            N, Mx + Math.Sign(Mx.NewtonMeters) * shift.Added, My, Vx, Vy, T, ShiftSource,
            EccentricityFloor, Alternates.Select(arm => arm.WithTensileShift(shiftLengthOf)), shift);
    }

    /// <summary>
    ///     A bare action pair scaled, each component and the shift source by the factor. Only bare actions scale: a pair
    ///     with a floor, alternates or a shift is rejected.
    /// </summary>
    internal UlsDesignActions ScaledBy(double scale)
    {
        if (TensileShift is not null || EccentricityFloor is not null || !Alternates.IsEmpty)
            throw new InvalidOperationException(
                "Only bare actions scale: a floor, an alternate or a shift is read at the actions it was sized on.");

        // The shift source scales with the components, so a window read along the member matches
        // the scaled shears.
        return new UlsDesignActions(
            N, Mx * scale, My * scale, Vx * scale, Vy * scale, T * scale, ShiftSource.ScaledBy(scale), null, null, null);
    }

    /// <summary>
    ///     These actions, and their alternates, with the tensile force resultant's shift removed
    ///     (<see cref="TensileForceShift.Bare" />).
    /// </summary>
    internal UlsDesignActions WithoutTensileShift()
    {
        // Mx falls back to the shift's Bare moment where one was recorded and is kept as it is
        // otherwise. Alternates are unshifted the same way. The result carries no shift, so a
        // second call changes nothing.
        return new UlsDesignActions(
            N, TensileShift?.Bare ?? Mx, My, Vx, Vy, T, ShiftSource, EccentricityFloor, Alternates.Select(arm => arm.WithoutTensileShift()), null);
    }

    /// <summary>
    ///     These actions with the given chord forces added to the axial force and the moments. The result carries no floor,
    ///     no alternates and no shift.
    /// </summary>
    internal UlsDesignActions WithChordForces(Force n, Torque mx, Torque my) =>
        new(N + n, Mx + mx, My + my, Vx, Vy, T, ShiftSource);

    /// <summary>
    ///     The design actions for the given actions at the section, their moments raised by the
    ///     <see cref="MinimumEccentricityFloor">minimum eccentricity floor</see>, with the tensile shift read at the section.
    /// </summary>
    public static UlsDesignActions For(
        DesignActions actions,
        ConcreteSection section,
        MemberType memberType,
        MinimumEccentricityMode mode)
        => For(actions.AsComponents(), section, memberType, mode, TensileShiftSource.AtTheSection.Instance);

    private static UlsDesignActions For(
        DesignActions.Components actions,
        ConcreteSection section,
        MemberType memberType,
        MinimumEccentricityMode mode,
        TensileShiftSource shiftSource)
    {
        // The floor is applied before the alternates are built, because the mirrored arms come
        // from the floored result.
        var floored = MinimumEccentricityFloor.Apply(section, actions, memberType, mode);

        // The floor's mirrored moments become this pair's alternate arms.
        var alternates = floored.Alternates.IsEmpty
            ? AlternateArms.None
            : AlternatesOf(actions, floored, shiftSource);

        // Only the moments come from the floor, while shear, torsion and axial force are the
        // unfloored components. Neither this pair nor its alternates carry a tensile shift yet;
        // WithTensileShift adds it afterwards.
        return new UlsDesignActions(
            actions.N, floored.Mx, floored.My, actions.Vx, actions.Vy, actions.T, shiftSource,
            floored.Application, alternates);
    }

    /// <remarks>
    ///     Each alternate carries the moments of one of the floor's mirrored arms with this pair's other components; its
    ///     tensile shift is recorded afterwards (<see cref="WithTensileShift" />).
    /// </remarks>
    private static AlternateArms AlternatesOf(
        DesignActions.Components actions,
        MinimumEccentricityFloor.FlooredMoments floored,
        TensileShiftSource shiftSource)
        => new(floored.Alternates.Select(alt => new UlsDesignActions(
                actions.N, alt.Mx, alt.My, actions.Vx, actions.Vy, actions.T, shiftSource, alt.Application)).ToArray()
            .ToImmutableArray());

    /// <summary>The pair of a load case's analysed forces, floored by minimum eccentricity, with the case's tensile shift source.</summary>
    public static UlsDesignActions For(
        Checks.IDesignCase loadCase, ConcreteSection section, MemberType memberType, MinimumEccentricityMode mode)
        => For(DesignActions.ComponentsOf<IForceComponents>(loadCase.Forces, memberType), section, memberType, mode, loadCase.TensileShift);
}
