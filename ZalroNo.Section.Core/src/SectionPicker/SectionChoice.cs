using System.Collections.Immutable;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

public static class SectionCatalog
{
    /// <summary>The parametric shapes, in the order the picker lists them.</summary>
    public static ImmutableArray<ParametricSectionChoice> ParametricChoices { get; } =
    [
        new()
        {
            // Each shape should appear once. MemberInvertedT picks the inverted T with Single,
            // which throws during type initialisation if that shape is missing or repeated.
            Shape = SectionShape.Rectangular,
            Name = "Rectangular",
            Description = "Width and height",
        },
        new()
        {
            Shape = SectionShape.TSection,
            Name = "T-Section",
            Description = "Flange over a web",
        },
        new()
        {
            Shape = SectionShape.InvertedT,
            Name = "Inverted T",
            Description = "Web over a flange",
        },
        new()
        {
            Shape = SectionShape.Circular,
            Name = "Circular",
            Description = "One diameter",
        },
        new()
        {
            Shape = SectionShape.IGirder,
            Name = "I-Section",
            Description = "Two flanges and a web",
        },
        new()
        {
            Shape = SectionShape.SlabStrip,
            Name = "Slab Strip",
            Description = "One metre of slab",
        },
        new()
        {
            Shape = SectionShape.CustomOutline,
            Name = "Custom Outline",
            Description = "Corner coordinates",
        },
    ];

    /// <summary>The offered hollow-core profiles.</summary>
    public static ImmutableArray<PrefabSectionChoice> PrefabChoices { get; } =
        [.. HollowCoreProfileCatalog.Offered.Select(p => new PrefabSectionChoice { Profile = p })];

    /// <summary>The inverted T, flagged as the member beam choice.</summary>
    public static ParametricSectionChoice MemberInvertedT { get; } =
        ParametricChoices.Single(choice => choice.Shape == SectionShape.InvertedT) with
        {
            IsMemberBeamChoice = true,
        };

    /// <summary>The member inverted T, named and flagged as the L section.</summary>
    public static ParametricSectionChoice LSection { get; } =
        MemberInvertedT
        with
        {
            // This derives from MemberInvertedT, so it keeps the inverted T shape and the member
            // beam flag. IsLSection makes its Id "L-section". It is not in All, so TryFind never
            // returns it.
            IsLSection = true,
            Name = "L-section",
            Description = "One ledge",
        };

    /// <summary>Everything that can be selected today, in the order the picker lists it.</summary>
    public static ImmutableArray<SectionChoice> All { get; } =
        [.. ParametricChoices.Cast<SectionChoice>(), .. PrefabChoices.Cast<SectionChoice>()];

    /// <summary>The choice in <see cref="All"/> whose id is <paramref name="id"/>, or nothing.</summary>
    public static SectionChoice? TryFind(string id) =>
        All.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.Ordinal));

    /// <summary>The entry for a cited profile that the catalogue no longer offers — not in
    /// <see cref="All"/>. <see langword="null"/> when there is no cited profile or it is
    /// still offered.</summary>
    public static PrefabSectionChoice? WithdrawnChoiceFor(HollowCoreProfile? citedProfile) =>
        citedProfile is not null && !citedProfile.Offering.IsOffered
            ? new PrefabSectionChoice { Profile = citedProfile }
            : null;

    /// <summary>The full list, the withdrawn entry appended last.</summary>
    public static ImmutableArray<SectionChoice> AllFor(HollowCoreProfile? citedProfile)
    {
        // With no cited profile, or one still offered, the shared All array comes back unchanged.
        // Otherwise a new array is built with the withdrawn entry appended last.
        var withdrawn = WithdrawnChoiceFor(citedProfile);
        return
            withdrawn is null
                ? All
                : [.. All, withdrawn];
    }
}

/// <summary>
/// The choice kinds are the two sealed records below. Each overrides Match to call only its own
/// delegate, so every member built on Match covers both kinds.
/// </summary>
public abstract record SectionChoice
{
    /// <summary>Dispatches on the kind of choice.</summary>
    public abstract TResult Match<TResult>(
        Func<ParametricSectionChoice, TResult> parametric,
        Func<PrefabSectionChoice, TResult> prefab
    );

    /// <summary>Identifies the choice — "L-section" or a <see cref="SectionShape"/>'s display
    /// name for a parametric shape, the profile id for a prefab.</summary>
    public string Id =>
        Match(
            parametric => parametric.IsLSection ? "L-section" : SectionShapes.DisplayName(parametric.Shape),
            prefab => prefab.Profile.Id
        );

    public string Title =>
        Match(parametric => parametric.Name, prefab => prefab.Profile.Designation);

    public string Subtitle =>
        Match(parametric => parametric.Description, prefab => prefab.Profile.Manufacturer);

    /// <summary>
    /// The family depends only on the kind of choice, not on its shape or profile.
    /// </summary>
    public SectionFamily Family =>
        Match(_ => SectionFamily.Parametric, _ => SectionFamily.HollowCore);

    /// <summary>Whether the picker offers it today.</summary>
    public bool IsAvailable => Match(parametric => parametric.IsBuilt, _ => true);

    /// <summary>The shape the section would ship with if chosen now.</summary>
    /// <remarks>
    /// A parametric shape opens at its defaults; the custom outline is seeded from the
    /// current geometry, or is nothing without one; a prefab resolves its profile.
    /// </remarks>
    public GeometryState PreviewGeometry(GeometryState current) =>
        Match<GeometryState>(
            parametric =>
                parametric.Shape == SectionShape.CustomOutline
                    ? current is null
                        ? null
                        : ExplicitOutlineSeed.From(current)
                    : GeometryState.CreateDefault(parametric.Shape),
            prefab => HollowCoreProfileResolver.Resolve(prefab.Profile)
        );

    /// <summary>Whether this choice is the custom outline.</summary>
    public bool IsStatedOutline => Match(parametric => parametric.Shape == SectionShape.CustomOutline, _ => false);

    /// <summary>The long form of the name: a prefab's designation qualified by its
    /// manufacturer.</summary>
    public string FullName =>
        Match(
            parametric => parametric.Name,
            prefab => SectionPickerCopy.ProductFullName(prefab.Profile.Designation, prefab.Profile.Manufacturer)
        );

    /// <summary>Everything the finder reads — every name a record is known by.</summary>
    public IReadOnlyList<string> SearchTerms =>
        Match<IReadOnlyList<string>>(
            parametric =>
            [
                parametric.Name,
                parametric.Description,
                SectionShapes.DisplayName(parametric.Shape),
                .. CommonSizeLadders.For(parametric)?.Designations ?? [],
            ],
            prefab =>
            [
                prefab.Profile.Designation,
                .. prefab.Profile.AlternativeDesignations,
                prefab.Profile.Manufacturer,
                ProfileCountries.DisplayName(prefab.Profile.Country),
                prefab.Profile.DrawingNumber ?? "",
                prefab.Profile.Plant ?? "",
            ]
        );

    /// <summary>
    /// Runs the action for this kind of choice. Both actions are checked for null before dispatch,
    /// even though only one of them runs.
    /// </summary>
    public void Switch(
        Action<ParametricSectionChoice> parametric,
        Action<PrefabSectionChoice> prefab
    )
    {
        ArgumentNullException.ThrowIfNull(parametric);
        ArgumentNullException.ThrowIfNull(prefab);
        // Match needs a result, so each branch returns a dummy value that is then discarded.
        _ = Match(
            p =>
            {
                parametric(p);
                return true;
            },
            x =>
            {
                prefab(x);
                return true;
            }
        );
    }

    /// <summary>
    /// Whether every part of the query is found in one of the search terms, taken
    /// case-blindly and as letters and digits only. A word that opens with a digit joins
    /// the word before it, so "ipe 200" still names the IPE 200.
    /// </summary>
    public bool Matches(string query) =>
        Parts(query ?? "").All(part => SearchTerms.Any(t => Searchable(t).Contains(part, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Splits a query into the parts Matches looks for. A null, blank or punctuation-only query
    /// yields no parts, so Matches is true for every choice. For example, "hc 320 x 1200" yields
    /// "hc320" and "x1200".
    /// </summary>
    private static IEnumerable<string> Parts(string query)
    {
        var part = "";
        // A null separator array splits on any white space, and empty entries are removed, so runs
        // of spaces give no empty words.
        foreach (var word in query.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries))
        {
            var searchable = Searchable(word);
            // A word made only of punctuation, such as "-" or "×", is dropped and does not close
            // the current part.
            if (searchable.Length == 0)
            {
                continue;
            }

            // A word opening with a letter starts a new part; figures stay with the
            // name before them.
            if (part.Length > 0 && char.IsLetter(searchable[0]))
            {
                yield return part;
                part = "";
            }

            // A part keeps growing until a word opens with a letter. A leading word that opens
            // with a digit still starts the first part.
            part += searchable;
        }

        // The words after the last letter-led word are still pending here and have to be flushed.
        if (part.Length > 0)
        {
            yield return part;
        }
    }

    /// <summary>Letters and digits only — the dashes, the times sign and the plus a
    /// designation is punctuated with are noise in a query, so "sfb520-28",
    /// "S355JR" and "470×150" are found as what they are called.</summary>
    private static string Searchable(string text) =>
        new([.. text.Where(char.IsLetterOrDigit)]);
}

/// <summary>
/// A parametric shape, the L-section included, which shares the inverted T shape.
/// </summary>
public sealed record ParametricSectionChoice : SectionChoice
{
    public required SectionShape Shape { get; init; }
    public bool IsLSection { get; init; }

    /// <summary>Marks the inverted T that opens the member beam; see
    /// <see cref="SectionCatalog.MemberInvertedT"/>.</summary>
    internal bool IsMemberBeamChoice { get; init; }

    public required string Name { get; init; }
    public required string Description { get; init; }

    /// <summary>True when the shape can be selected by name, is the custom outline (stated in the
    /// picker's outline editor), or this is the member beam choice.</summary>
    public bool IsBuilt => IsMemberBeamChoice || IsStatedOutline || SectionShapes.IsSelectable(Shape);

    /// <summary>
    /// Always the parametric branch.
    /// </summary>
    public override TResult Match<TResult>(
        Func<ParametricSectionChoice, TResult> parametric,
        Func<PrefabSectionChoice, TResult> prefab
    ) => parametric(this);
}

public sealed record PrefabSectionChoice : SectionChoice
{
    public required HollowCoreProfile Profile { get; init; }

    /// <summary>
    /// Always the prefab branch.
    /// </summary>
    public override TResult Match<TResult>(
        Func<ParametricSectionChoice, TResult> parametric,
        Func<PrefabSectionChoice, TResult> prefab
    ) => prefab(this);
}

public static class SectionFamilies
{
    /// <summary>
    /// This switch has no default arm, so any SectionFamily value not listed throws
    /// SwitchExpressionException.
    /// </summary>
    public static string DisplayName(SectionFamily family) =>
        family switch
        {
            SectionFamily.Parametric => "Parametric shapes",
            SectionFamily.HollowCore => "Hollow core",
        };

    /// <summary>
    /// This switch also has no default arm, so an unlisted family throws rather than counting as
    /// not prefab.
    /// </summary>
    public static bool IsPrefab(SectionFamily family) =>
        family switch
        {
            SectionFamily.Parametric => false,
            SectionFamily.HollowCore => true,
        };
}
