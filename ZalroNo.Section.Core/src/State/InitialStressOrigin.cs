using System;
using System.Collections.Frozen;
using System.Linq;
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Where the strand initial stress came from.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "originType")]
[JsonDerivedType(typeof(OnTheDrawing), "OnTheDrawing")]
[JsonDerivedType(typeof(NotStated), "NotStated")]
[JsonDerivedType(typeof(DefaultTaken), "DefaultTaken")]
[JsonDerivedType(typeof(OnOtherDrawings), "OnOtherDrawings")]
[JsonDerivedType(typeof(Carried), "Carried")]
[JsonDerivedType(typeof(Typed), "Typed")]
[JsonDerivedType(typeof(TypedPerStrand), "TypedPerStrand")]
public abstract record InitialStressOrigin
{
    /// <summary>
    /// The application default expressed as a factor of fpk.
    /// </summary>
    public const double AppDefaultFactor = 0.75;

    /// <summary>
    /// The private constructor limits subtypes to the nested records, so Match and the switch in
    /// Read cover every case. A new case needs its own Match parameter and a JsonDerivedType entry,
    /// or it will not serialize.
    /// </summary>
    private InitialStressOrigin()
    {
    }

    /// <summary>
    /// Each subtype calls only its own handler.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<OnTheDrawing, TResult> onTheDrawing,
        Func<NotStated, TResult> notStated,
        Func<DefaultTaken, TResult> defaultTaken,
        Func<OnOtherDrawings, TResult> onOtherDrawings,
        Func<Carried, TResult> carried,
        Func<Typed, TResult> typed,
        Func<TypedPerStrand, TResult> typedPerStrand);

    /// <summary>
    /// Without a pick only three origins can survive. TypedPerStrand, Carried and NotStated are
    /// kept when they still hold. A null origin and all other origins become Typed.
    /// </summary>
    internal static InitialStressOrigin Unpicked(PrestressingState prestressing)
    {
        if (prestressing.InitialStressOrigin is TypedPerStrand
                { } typedPerStrand
            && typedPerStrand.HoldsOn(prestressing))
            return typedPerStrand;

        // On an empty layout All is true, so a stored Carried is kept there.
        if (prestressing.InitialStressOrigin is Carried
                { } carried
            && prestressing.Layout.InitialStresses_MPa.All(
                stress => stress == prestressing.DefaultInitialStress_MPa))
            return carried;

        // Unlike Carried, this also requires the default itself to still be the application
        // default for the current grade.
        if (prestressing.InitialStressOrigin is NotStated
                { } notStated
            && prestressing.DefaultInitialStress_MPa
            == AppDefault_MPa(prestressing.StrandGrade)
            && prestressing.Layout.InitialStresses_MPa.All(
                stress => stress == prestressing.DefaultInitialStress_MPa))
            return notStated;

        return new Typed();
    }

    /// <summary>
    /// For example, with fpk = 1860 MPa the default is 0.75 × 1860 = 1395 MPa.
    /// </summary>
    public static double AppDefault_MPa(string strandGrade) =>
        AppDefaultFactor * EC2PrestressingSteel.GradeByName(strandGrade).Fpk_MPa;

    internal static InitialStressOrigin Read(
        StrandPatternPick pick,
        PrestressingState prestressing)
    {
        // This yields a value only when every strand holds one and the same stress and it equals
        // the default. Mixed stresses or an empty layout give null, which makes every check below
        // false. With the default at 1395, [1395, 1395] gives 1395, but [1395, 1300] gives null.
        var held = prestressing.Layout.InitialStresses_MPa.Distinct().ToList() is
                   [var stress]
                && stress == prestressing.DefaultInitialStress_MPa
            ? stress
            : (double?)null;

        // This is an exact double comparison, so the force-derived stress must match the held
        // value bit for bit.
        var onTheDrawing =
            pick.InitialStressFromForce_MPa is { } force
            && held == force;

        // This needs the pick to state no force at all. A drawing reading takes precedence over
        // it.
        var notStated = !onTheDrawing
                        && pick.InitialStressFromForce_MPa == null
                        && held == AppDefault_MPa(prestressing.StrandGrade);

        // A held stress that the catalog publishes may have been carried in
        // from a style.
        var carried = !onTheDrawing
                      && held is { } value
                      && PublishedStresses_MPa.Value.Contains(value);

        // A stored origin always wins over inference, and inference is only the fallback when none
        // is stored. Its order is drawing, then not stated, then carried, then typed. Whatever is
        // chosen is then re-checked, except NotStated and Typed, which pass through unchanged.
        return (prestressing.InitialStressOrigin ?? (onTheDrawing
                ? new OnTheDrawing()
                : notStated
                    ? new NotStated()
                    : carried
                        ? new Carried()
                        : new Typed())) switch
        {
            OnTheDrawing drawing => KeepIfHolds(onTheDrawing, drawing),

            NotStated unstated => unstated,

            // A retired stored default reads back as not stated.
            DefaultTaken => new NotStated(),

            // The other-drawing reading holds only while the pick keeps the
            // same strand and names the same producer with the held value.
            OnOtherDrawings taken => KeepIfHolds(
                held is { } heldStress
                && pick.HasSameStrandAs(prestressing)
                && pick.InitialStressOnOtherDrawings is { } other
                && other.Producer == taken.Producer
                && other.Stress.Evaluate() == heldStress,
                taken),

            Carried carry => KeepIfHolds(carried, carry),

            Typed typed => typed,

            TypedPerStrand perStrand =>
                perStrand.HoldsOn(prestressing)
                    ? perStrand
                    : new Typed(),
        };
    }

    /// <summary>
    /// Every initial stress the catalog's strand patterns publish, computed
    /// once on first use.
    /// </summary>
    private static readonly Lazy<FrozenSet<double>> PublishedStresses_MPa =
        new(() => HollowCoreProfileCatalog.All
            .SelectMany(profile => profile.StrandLadder?.Alternatives ?? [])
            .SelectMany(
                alternative => alternative.Patterns.Select(
                    pattern => pattern.InitialStressFrom(alternative)))
            .OfType<double>()
            .ToFrozenSet());

    /// <summary>
    /// Keeps the stored origin where it still holds, and falls back to
    /// <see cref="Typed"/> otherwise.
    /// </summary>
    internal static InitialStressOrigin KeepIfHolds(
        bool holds,
        InitialStressOrigin stored) =>
        holds
            ? stored
            : new Typed();

    /// <summary>
    /// The drawing declares what the strand initial stress is.
    /// </summary>
    public sealed record OnTheDrawing : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            onTheDrawing(this);
    }

    /// <summary>
    /// No initial stress is stated; the application default applies.
    /// </summary>
    public sealed record NotStated : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            notStated(this);
    }

    /// <summary>
    /// The application default was taken into the model. Retired: it reads
    /// back as <see cref="NotStated"/>.
    /// </summary>
    public sealed record DefaultTaken : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            defaultTaken(this);
    }

    /// <summary>
    /// The stress was taken from the named producer's drawings.
    /// </summary>
    public sealed record OnOtherDrawings(string Producer) : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            onOtherDrawings(this);
    }

    /// <summary>
    /// The held stress is a value some catalog style publishes, carried onto
    /// the layout.
    /// </summary>
    public sealed record Carried : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            carried(this);
    }

    /// <summary>
    /// A typed value with no other recorded origin.
    /// </summary>
    public sealed record Typed : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            typed(this);
    }

    /// <summary>
    /// A stress derived from a typed force per strand. It stands only while
    /// the layout's uniform area per strand turns that force into the very
    /// stress the layout holds (<see cref="HoldsOn"/>).
    /// </summary>
    public sealed record TypedPerStrand(double Force_kN) : InitialStressOrigin
    {
        public override TResult Match<TResult>(
            Func<OnTheDrawing, TResult> onTheDrawing,
            Func<NotStated, TResult> notStated,
            Func<DefaultTaken, TResult> defaultTaken,
            Func<OnOtherDrawings, TResult> onOtherDrawings,
            Func<Carried, TResult> carried,
            Func<Typed, TResult> typed,
            Func<TypedPerStrand, TResult> typedPerStrand) =>
            typedPerStrand(this);

        /// <summary>
        /// This holds only if the layout has a uniform area per strand and exactly one distinct
        /// stress. That stress must equal the typed force turned into a stress over that area,
        /// compared exactly. An empty layout or mixed stresses never hold.
        /// </summary>
        internal bool HoldsOn(PrestressingState prestressing) =>
            InitialStressFromForce.UniformAreaPerStrand_mm2(prestressing.Layout)
                is { } uniformArea
            && prestressing.Layout.InitialStresses_MPa.Distinct().ToList() is
                [var stress]
            && stress == InitialStressFromForce.Typed(Force_kN, uniformArea)
                .Evaluate();
    }
}
