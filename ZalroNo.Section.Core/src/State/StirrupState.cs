using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// How a member's stirrups are entered: a closed link with its leg count, or smeared
/// (node-to-node) links with their transverse spacing.
///
/// The two kinds share one cage and its pooled values: the shared fields (diameter, spacing,
/// grade, bend diameter, cover) and their defaults live on this record, so switching kind
/// keeps them. The fields declared in <see cref="ClosedLink" /> or <see cref="SmearedLinks" />
/// belong to that kind alone and never carry over (<see cref="EnteredAsFor" />).
/// </summary>
[JsonDerivedType(typeof(ClosedLink), "closedLink")]
[JsonDerivedType(typeof(SmearedLinks), "smearedLinks")]
public abstract partial record StirrupState
{
    /// <summary>
    /// Private, so only the nested ClosedLink and SmearedLinks can derive; Match and the JSON
    /// discriminators therefore cover every kind there is.
    /// </summary>
    private StirrupState()
    {
    }

    /// <summary>Whether links are modelled at all. The default is off.</summary>
    public bool IsEnabled { get; init; }

    /// <summary>The stirrup bar diameter in mm (8 mm denotes an R8 link).</summary>
    public double Diameter
    {
        get;
        init;
    } = 8;

    /// <summary>The longitudinal spacing between links, in mm.</summary>
    public double Spacing
    {
        get;
        // This check runs on every object initializer, every with-expression and on JSON
        // deserialization, so an out-of-range spacing can never be stored. EnabledAtSharedDefaults
        // copies DefaultSpacing through here, so a DefaultSpacing of zero or less makes Enable,
        // and with it ClearCage, throw.
        init
        {
            // Written as !(value > 0) so that NaN fails along with zero and negatives; value <= 0
            // would let NaN through.
            if (!(value > 0))
                throw new ArgumentOutOfRangeException(nameof(Spacing), value, "A link spacing is positive.");
            field = value;
        }
    } = 200;

    /// <summary>The steel grade the link cage is built from; defaults to the standard reinforcement grade.</summary>
    public ReinforcementGrade Grade
    {
        get;
        init;
    } = StandardMaterials.Reinforcement.Default;

    /// <summary>The internal bend diameter of a shear stirrup hook, in mm. Defaults to 4ϕ for the
    /// default 8 mm stirrup.</summary>
    public double BendDiameter
    {
        // WithDiameterTrackingTheMinimumMandrel moves the bend diameter only while it equals the
        // mandrel minimum for the current diameter. A default that differs from the minimum for
        // the default diameter is treated as a user-entered value and stays fixed when the
        // diameter changes.
        get;
        init;
    } = 32;

    /// <summary>The link-cage cover setting.</summary>
    public LinkCoverSetting Cover
    {
        // Cover has no Default counterpart; EnabledAtSharedDefaults always resets it to
        // LinkCoverSetting.Default rather than to the last setting.
        get;
        init;
    } = LinkCoverSetting.Default;

    /// <summary>
    /// The diameter the link entry offers next, in mm.
    /// </summary>
    public double DefaultDiameter { get; init; } = 8;

    /// <summary>
    /// The spacing the link entry offers next, in mm: the value last entered, or the 200 mm
    /// initial value when nothing has been entered yet.
    /// </summary>
    public double DefaultSpacing { get; init; } = 200;

    /// <summary>
    /// The grade the link entry offers next: the grade last entered, or the standard
    /// reinforcement grade when nothing has been entered yet.
    /// </summary>
    public ReinforcementGrade DefaultGrade { get; init; } = StandardMaterials.Reinforcement.Default;

    /// <summary>
    /// The bend diameter the link entry offers next: the value last entered, or 4ϕ for the
    /// default stirrup diameter when nothing has been entered yet.
    /// </summary>
    public double DefaultBendDiameter { get; init; } = 32;

    /// <summary>
    /// The minimum mandrel diameter for a shear stirrup bend, given its bar diameter.
    /// </summary>
    public static double DefaultBendDiameterForStirrup(double stirrupDiameterMm) =>
        EC2DetailingChecker.MinimumMandrelDiameter_mm(stirrupDiameterMm);

    /// <summary>
    /// The stirrup diameter change with BendDiamter tracking EC2 rule, this keeps BendDiameter being
    /// at least EC2 requirment when link diameter changes
    /// </summary>
    public StirrupState WithDiameterTrackingTheMinimumMandrel(double diameter_mm) => this with
    {
        Diameter = diameter_mm,
        BendDiameter =
            Math.Abs(BendDiameter - DefaultBendDiameterForStirrup(Diameter)) < 1e-6
                ? DefaultBendDiameterForStirrup(diameter_mm)
                : BendDiameter,
    };

    /// <summary>
    /// The empty link cage a member of this kind presents before links are entered: the kind's
    /// own record (<see cref="ClosedLink.Empty" /> or <see cref="SmearedLinks.Empty" />), untouched.
    /// </summary>
    public static StirrupState EmptyFor(MemberType memberType) =>
        memberType switch
        {
            MemberType.Slab => SmearedLinks.Empty,
            MemberType.Beam => ClosedLink.Empty,
            MemberType.HollowCoreSlab => ClosedLink.Empty,
        };

    /// <summary>
    /// Whether <paramref name="links"/> already holds the kind <paramref name="memberType"/>
    /// enters; when it does, <see cref="EnteredAsFor"/> hands it back untouched, cage defaults
    /// and all.
    /// </summary>
    public static bool AreEnteredAsFor(MemberType memberType, StirrupState links) =>
        links.GetType() == EmptyFor(memberType).GetType();

    /// <summary>
    /// The link cage <paramref name="links"/> presents as a <paramref name="memberType"/> — its
    /// own record if it's already the kind <paramref name="memberType"/> enters, otherwise that
    /// kind's empty record carrying the shared values of <paramref name="links"/> once cleared
    /// (<see cref="ClearCage"/>). The fields of the kind left behind never carry over.
    /// </summary>
    public static StirrupState EnteredAsFor(MemberType memberType, StirrupState links) =>
        AreEnteredAsFor(memberType, links)
            ? links
            : EmptyFor(memberType).CarryingSharedValuesOf(links.ClearCage());

    /// <summary>
    /// The ColumnLinkZone of <paramref name="links"/>, or null if not a closed link.
    /// </summary>
    public static ColumnLinkZone? ColumnZoneOf(StirrupState links) =>
        links.Match(
            link => (ColumnLinkZone?)link.ColumnZone,
            _ => null);

    /// <summary>
    /// The FlangeTransverseReinforcementState of <paramref name="links"/>, or null if not a closed link.
    /// </summary>
    public static FlangeTransverseReinforcementState? FlangeBarsOf(StirrupState links) =>
        links.Match(
            link => link.FlangeTransverseReinforcement,
            _ => null);

    /// <summary>
    /// Calls the function matching this record's kind.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<ClosedLink, TResult> closedLink,
        Func<SmearedLinks, TResult> smearedLinks);

    /// <summary>
    /// A copy enabled and with the shared fields (stirrup diameter, spacing, grade and bend
    /// diameter) at their defaults and the cover at its standard setting — the shared half of
    /// <see cref="Enable"/> every override completes with its own fields.
    /// </summary>
    private protected StirrupState EnabledAtSharedDefaults() => this with
    {
        IsEnabled = true,
        Diameter = DefaultDiameter,
        Spacing = DefaultSpacing,
        Grade = DefaultGrade,
        BendDiameter = DefaultBendDiameter,
        Cover = LinkCoverSetting.Default,
    };

    /// <summary>
    /// A copy carrying the shared portion of <paramref name="cage"/> (under whatever kind this
    /// record is). Abstract because a new kind owns its own leg fields and must say how to be
    /// built from a sibling's cage.
    /// </summary>
    private protected abstract StirrupState CarryingSharedValuesOf(StirrupState cage);

    /// <summary>
    /// The hash of the kind's identity and its own fields; <see cref="ComputeHash"/> mixes it
    /// with the shared fields.
    /// </summary>
    private protected abstract int LinkHash();

    /// <summary>
    /// A copy with links switched off; every other field is kept.
    /// </summary>
    public StirrupState Disable() => this with { IsEnabled = false };

    /// <summary>
    /// Fully disabled, every field back to its default.
    /// </summary>
    public StirrupState ClearCage() => Enable().Disable();

    /// <summary>
    /// A copy enabled and carrying this cage's defaults, the kind's own fields included. How a
    /// member transitions to enabled.
    /// </summary>
    public abstract StirrupState Enable();

    /// <summary>Folds the whole cage into a value hash; used to detect edits. Both the shared
    /// fields and the active kind's own are mixed in, so a change to either is visible.</summary>
    public int ComputeHash()
    {
        // System.HashCode is seeded randomly per process, so these values can only be compared
        // within one run and never persisted. The order of the Add calls is part of the value.
        var m = new HashCode();
        m.Add(IsEnabled);
        m.Add(Diameter);
        m.Add(Spacing);
        // LinkHash mixes in the kind's name, so a closed link and smeared links with identical
        // shared fields still hash differently.
        m.Add(LinkHash());
        m.Add(Grade);
        m.Add(BendDiameter);
        m.Add(Cover);
        // The offered-next defaults are hashed too, so changing only what the entry will offer
        // next counts as an edit.
        m.Add(DefaultDiameter);
        m.Add(DefaultSpacing);
        m.Add(DefaultGrade);
        m.Add(DefaultBendDiameter);
        return m.ToHashCode();
    }
}
