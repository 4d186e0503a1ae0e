using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// What the section picker will solve for — "the" section, or the section one member carries —
/// and every fact of the dialog that follows from that.
/// </summary>
public abstract record SectionPickerScope
{
    /// <summary>
    /// Only the nested records can call this constructor, so EverySection and Member are the only
    /// variants. That is why the switches below have two arms and no fallback. A new variant needs
    /// an arm added to each switch, or that switch throws a SwitchExpressionException at runtime.
    /// </summary>
    private SectionPickerScope()
    {
    }

    /// <summary>The pick that changes no member — the default, and the shape of "the" section.</summary>
    public static SectionPickerScope Section { get; } = new EverySection();
    /// <summary>
    /// A pick that changes nothing — the section isn't assigned to one member. The variant's identity
    /// is its name: the instance the pick uses is <see cref="Section"/>.
    /// </summary>
    public sealed record EverySection() : SectionPickerScope;
    /// <summary>
    /// The section one member carries. <paramref name="MemberName"/> is the member's name — the
    /// label for it in the dialog. <paramref name="Rungs"/> appraises the strand rung rows.
    /// </summary>
    public sealed record Member(string MemberName, IStrandRungAppraiser Rungs) : SectionPickerScope
    {
        /// <summary>
        /// The member's role is a beam: only stated outlines are not offered to it, and no import.
        /// </summary>
        public bool IsBeam { get; init; }
        /// <summary>
        /// The ledge setbacks the member is already stamped with, used to seed the ledge widget on open.
        /// </summary>
        public LedgeBearingSetbacks? LedgeSetbacks { get; init; }
    }
    /// <summary>
    /// Whether this pick may use a section choice: the section pick takes any; a member pick takes
    /// hollow-core choices, stated outlines unless it is a beam, and a few parametric shapes.
    /// </summary>
    public bool Accepts(SectionChoice choice) => this switch
    {
        EverySection => true,
        Member m => (choice.Family == SectionFamily.HollowCore
                     || (!m.IsBeam && choice.IsStatedOutline))
                    || choice is ParametricSectionChoice
                    {
                        // These three shapes are accepted by any member pick, a beam's included,
                        // whatever the choice's family, because this test sits outside the IsBeam
                        // clause. So a beam member still takes hollow-core choices and these
                        // parametric shapes, and loses only stated outlines. Any other parametric
                        // shape is refused unless its family is hollow-core.
                        Shape: SectionShape.Rectangular or SectionShape.InvertedT
                            or SectionShape.SlabStrip,
                    },
    };
    /// <summary>The confirm label: "Use for {MemberName}" for a member pick, a fixed label
    /// for the section pick.</summary>
    public string ConfirmLabel => this switch
    {
        EverySection => "Use this section",
        Member m => SectionPickerCopy.UseFor(m.MemberName),
    };
    /// <summary>
    /// Whether this pick offers an import — every pick except a beam member's.
    /// </summary>
    public bool OffersImport => this is not Member m || !m.IsBeam;
    /// <summary>Whether this pick offers the family chips — only the section pick does.</summary>
    public bool OffersFamilyChips => this switch
    {
        EverySection => true,
        Member => false,
    };
    /// <summary>Whether applying this pick asserts an outline — a member pick does,
    /// the section pick does not.</summary>
    public bool DeclaresTheOutline => this switch
    {
        EverySection => false,
        Member => true,
    };
    /// <summary>Which declaration an import builds: a custom outline for the section pick,
    /// a hollow-core slab for a member pick.</summary>
    public SectionDeclaration ImportDeclaration => this switch
    {
        EverySection => new SectionDeclaration.CustomOutline(),
        Member => new SectionDeclaration.HollowCoreSlab(),
    };
}

/// <summary>
/// A rung row the section picker offers, paired with its identity in the project catalog
/// (<see cref="Profile"/> and <see cref="Pattern"/>).
/// </summary>
public sealed record OfferedRung(
    HollowCoreProfile Profile,
    StrandPatternRef Pattern,
    RungPremises Typed);
