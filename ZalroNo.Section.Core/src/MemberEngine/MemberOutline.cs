using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DesignCodes.Loads;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
///     A member's outline, whose shape follows what the section is designed as.
/// </summary>
internal abstract record MemberOutline
{
    /// <summary>
    /// Only the nested Plank, Beam and Strip can derive from this, since the constructor is
    /// private, so the set of outlines is closed. Of chooses among them. Hollow-core geometry
    /// always becomes a Plank, whatever the member type. A rectangle or a ledged outline becomes a
    /// Beam only when the member type is Beam. A slab strip becomes a Strip only as a Strip with no
    /// topping. Every other pairing yields null rather than throwing. Beam.Whole handles only the
    /// two shapes Of hands it, and throws on any other geometry.
    /// </summary>
    private MemberOutline()
    {
    }

    /// <summary>
    ///     The authored geometry the outline is built from.
    /// </summary>
    public abstract GeometryState Geometry { get; }

    /// <summary>
    ///     The whole outline, before any opening is cut into it.
    /// </summary>
    public abstract VoidedOutline Whole();

    /// <summary>
    ///     A hollow-core slab, its voided profile kept.
    /// </summary>
    /// <param name="Profile">
    ///     The slab's profile.
    /// </param>
    public sealed record Plank(HollowCoreGeometryState Profile) : MemberOutline
    {
        /// <inheritdoc />
        public override GeometryState Geometry => Profile;

        /// <inheritdoc />
        public override VoidedOutline Whole() => Profile.Resolve();
    }

    /// <summary>
    ///     A member beam, a rectangle or a ledged outline.
    /// </summary>
    /// <param name="Outline">
    ///     The beam's outline.
    /// </param>
    public sealed record Beam(GeometryState Outline) : MemberOutline
    {
        /// <inheritdoc />
        public override GeometryState Geometry => Outline;

        /// <inheritdoc />
        public override VoidedOutline Whole() => Outline switch
        {
            InvertedTGeometryState T => VoidedOutline.Create(T.Ring(), []),
            RectangularGeometryState R => VoidedOutline.Create(
                Length.FromMillimeters(R.Width),
                Length.FromMillimeters(R.Height),
                []),
            _ => throw new InvalidOperationException(
                "A member beam is a rectangle or a ledged outline, and Of builds no other.")
        };
    }

    /// <summary>
    ///     A solid slab strip, width and height read off the geometry that was authored.
    /// </summary>
    /// <param name="Slab">
    ///     The strip's geometry.
    /// </param>
    public sealed record Strip(SlabStripGeometryState Slab) : MemberOutline
    {
        /// <inheritdoc />
        public override GeometryState Geometry => Slab;

        /// <inheritdoc />
        public override VoidedOutline Whole() => VoidedOutline.Create(
            Length.FromMillimeters(Slab.Width),
            Length.FromMillimeters(Slab.Height),
            []);
    }

    /// <summary>
    ///     Builds the outline for a member, from its authored geometry.
    /// </summary>
    /// <param name="geometry">
    ///     The member's geometry.
    /// </param>
    /// <param name="memberType">
    ///     What the section is designed as, to choose the outline.
    /// </param>
    public static MemberOutline? Of(GeometryState geometry, MemberType memberType) => (geometry, memberType) switch
    {
        (HollowCoreGeometryState Profile, _) => new Plank(Profile),
        (RectangularGeometryState R, MemberType.Beam) => new Beam(R),
        (InvertedTGeometryState T, MemberType.Beam) => new Beam(T),
        (SlabStripGeometryState { Topping: null } S, MemberType.Slab) => new Strip(S),
        _ => null
    };
}

/// <summary>
///     Why a member's outline could not be built.
/// </summary>
public abstract record MemberProfileRefusal
{
    /// <summary>
    /// The private constructor limits refusals to the three nested records, so a switch over them
    /// can treat these as every reason there is. TooDeep and TooWide carry both the measured value
    /// and the limit, in millimetres.
    /// </summary>
    private MemberProfileRefusal()
    {
    }

    /// <summary>
    ///     The member is not a hollow-core slab.
    /// </summary>
    /// <param name="IsHollowCoreGeometry">
    ///     Whether the geometry is a hollow-core profile.
    /// </param>
    public sealed record NotAHollowCoreSlab(bool IsHollowCoreGeometry) : MemberProfileRefusal;

    /// <summary>
    ///     The profile is deeper than the limit.
    /// </summary>
    /// <param name="Height_mm">
    ///     The profile's height, in millimetres.
    /// </param>
    /// <param name="Limit_mm">
    ///     The limit, in millimetres.
    /// </param>
    public sealed record TooDeep(double Height_mm, double Limit_mm) : MemberProfileRefusal;

    /// <summary>
    ///     The profile is wider than the limit.
    /// </summary>
    /// <param name="Width_mm">
    ///     The profile's width, in millimetres.
    /// </param>
    /// <param name="Limit_mm">
    ///     The limit, in millimetres.
    /// </param>
    public sealed record TooWide(double Width_mm, double Limit_mm) : MemberProfileRefusal;
}
