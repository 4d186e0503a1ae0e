using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// Drives the grade selection control: a grade button which states the grade, and a list reaching
/// every grade in the library. The whole library is one flat list with a section heading naming
/// each library's source; the list can be narrowed to one library by its tag.
/// Management of the libraries and grades themselves happens elsewhere.
/// </summary>
public partial class GradePickerViewModel : ReactiveObject, IDisposable
{
    /// <summary>The quick-access segment that opens the full list.</summary>
    public const string MoreSegmentValue = "__more__";

    /// <summary>The quick-access segment naming an out-of-library designation.</summary>
    public const string UnlistedSegmentValue = "__unlisted__";

    /// <summary>The library tag that lifts the filter.</summary>
    public const string AllSourcesLabel = "All";

    /// <summary>Custom libraries sit after the built-in frameworks.</summary>
    private const int CustomSectionOrder = 1000;

    private readonly IGradeCatalog _catalog;
    private readonly CompositeDisposable _subscriptions = new();

    [Reactive]
    private bool _isListOpen;

    [Reactive]
    private string _searchQuery = string.Empty;

    [Reactive]
    private GradeChoice? _selectedGrade;

    [Reactive]
    private UnlistedGrade? _unlisted;

    private string? _shownName;

    /// <summary>The library the list is filtered to; null is everything.</summary>
    [Reactive]
    private string? _selectedSource;

    [ObservableAsProperty]
    private ImmutableList<GradeSegment> _segments = ImmutableList<GradeSegment>.Empty;

    [Reactive]
    private bool _offersQuickAccess = true;

    [ObservableAsProperty]
    private ImmutableList<GradeListItem> _listItems = ImmutableList<GradeListItem>.Empty;

    [ObservableAsProperty]
    private ImmutableList<GradeSourceTag> _sourceTags = ImmutableList<GradeSourceTag>.Empty;

    [ObservableAsProperty]
    private bool _hasSourceTags;

    [Reactive]
    private bool _offersLibraryActions;

    [ObservableAsProperty]
    private bool _hasNoMatches;

    [ObservableAsProperty]
    private string _selectedSegmentValue = "";

    public GradePickerViewModel(IGradeCatalog catalog)
    {
        _catalog = catalog;

        SelectGradeCommand = ReactiveCommand.Create<GradeChoice>(OnSelectGrade);
        SelectSourceCommand = ReactiveCommand.Create<GradeSourceTag>(OnSelectSource);
        OpenListCommand = ReactiveCommand.Create(OpenList);
        CloseListCommand = ReactiveCommand.Create(() => { IsListOpen = false; });
        CreateCustomGradeCommand = ReactiveCommand.Create(() => { IsListOpen = false; });
        DefineRecognisedDesignationCommand = ReactiveCommand.Create<RecognisedDesignation, RecognisedDesignation>(designation =>
        {
            IsListOpen = false;
            return designation;
        });
        ActivateSegmentCommand = ReactiveCommand.Create<string>(OnActivateSegment);

        EditGradeCommand = ReactiveCommand.Create<GradeChoice, GradeChoice>(OnRowAction);
        DuplicateGradeCommand = ReactiveCommand.Create<GradeChoice, GradeChoice>(OnRowAction);
        RemoveGradeCommand = ReactiveCommand.Create<GradeChoice, GradeChoice>(OnRowAction);

        // StartWith makes every pipeline below build once at construction instead of waiting for
        // the first catalog event. Each subscription attaches its own handler to GradesChanged.
        IObservable<Unit> gradesChanged = Observable.FromEvent(handler => catalog.GradesChanged += handler, handler => catalog.GradesChanged -= handler).StartWith(Unit.Default);

        // Runs on every catalog change. It drops a filter whose library no longer has any grades;
        // All is true on an empty catalog, so the filter is cleared then too. It also re-resolves
        // a grade set by name, because what is published under that name can change once the
        // libraries load.
        gradesChanged.Subscribe(_ =>
        {
            if (SelectedSource is { } source && _catalog.AllGrades().All(g => g.Library.Id != source))
            {
                SelectedSource = null;
            }
            // _shownName is set only by ShowSelectedByName and is cleared by an id or user pick,
            // so those are never overwritten here.
            if (_shownName is { } shownName)
            {
                Show(shownName);
            }
        }).DisposeWith(_subscriptions);

        // The list and its empty state come from one build, so the two never disagree.
        IObservable<(bool Searched, ImmutableList<GradeListItem> Items)> built = Observable.CombineLatest(
                this.WhenAnyValue(x => x.SearchQuery, x => x.SelectedGrade, x => x.SelectedSource, x => x.OffersLibraryActions),
                gradesChanged,
                (inputs, _) => inputs)
            .Select(inputs => (Searched: inputs.Item1.Trim().Length > 0 || inputs.Item3 is not null, Items: BuildListItems(inputs.Item1)))
            .Replay(1).RefCount();

        _listItemsHelper = built.Select(state => state.Items)
            .ToProperty(this, x => x.ListItems, scheduler: null).DisposeWith(_subscriptions);

        // Notices and alias rows count as items, so a query matching only a recognised designation
        // is not reported as having no matches. An empty list with a blank query and no filter is
        // never reported either.
        _hasNoMatchesHelper = built.Select(state => state.Searched && state.Items.Count == 0)
            .ToProperty(this, x => x.HasNoMatches, scheduler: null).DisposeWith(_subscriptions);

        IObservable<ImmutableList<GradeSourceTag>> sourceTags = this.WhenAnyValue(x => x.SelectedSource)
            .CombineLatest(gradesChanged, (selected, _) => selected)
            .Select(BuildSourceTags)
            .Replay(1).RefCount();

        _sourceTagsHelper = sourceTags.ToProperty(this, x => x.SourceTags, scheduler: null).DisposeWith(_subscriptions);
        // The All tag is always present, so more than two tags means at least two libraries; with
        // a single library there is nothing to filter between.
        _hasSourceTagsHelper = sourceTags.Select(tags => tags.Count > 2).ToProperty(this, x => x.HasSourceTags, scheduler: null).DisposeWith(_subscriptions);

        // The previous row is kept while the quick-access flag is unchanged and StillShows accepts
        // it for the current grade, so picking a grade already in the row does not reshuffle it.
        // The seed's flag is false and OffersQuickAccess starts true, so the first value always
        // builds.
        _segmentsHelper = this.WhenAnyValue(x => x.SelectedGrade, x => x.Unlisted, x => x.OffersQuickAccess)
            .CombineLatest(gradesChanged, (shown, _) => shown)
            .Scan((Segments: ImmutableList<GradeSegment>.Empty, QuickAccess: false), (last, shown) =>
                last.QuickAccess == shown.Item3 && GradeQuickAccessRow.StillShows(last.Segments, _catalog, shown.Item1, shown.Item2)
                    ? last
                    : (GradeQuickAccessRow.Build(_catalog, shown.Item1, shown.Item2, shown.Item3), shown.Item3))
            .Select(state => state.Segments)
            .ToProperty(this, x => x.Segments, scheduler: null).DisposeWith(_subscriptions);

        // Derived from the two fields rather than stored, so assigning SelectedGrade and Unlisted
        // directly keeps the segment value in step.
        _selectedSegmentValueHelper = this.WhenAnyValue(x => x.SelectedGrade, x => x.Unlisted)
            .Select(shown => shown.Item2 is not null ? UnlistedSegmentValue : shown.Item1?.Id ?? "")
            .ToProperty(this, x => x.SelectedSegmentValue, scheduler: null).DisposeWith(_subscriptions);
    }

    /// <summary>The grade the programme has set, shown whatever the selection state; a null id
    /// shows nothing.</summary>
    public void ShowSelected(string? gradeId)
    {
        _shownName = null;
        Show(string.IsNullOrEmpty(gradeId) ? null : _catalog.Find(gradeId), null);
    }

    /// <summary>The name of a programme-set grade, showing whichever grade is published under
    /// that name once the libraries load, and otherwise the name itself as an unlisted entry.</summary>
    public void ShowSelectedByName(string? gradeName)
    {
        // A blank name leaves both the shown grade and any tracked name untouched.
        if (string.IsNullOrEmpty(gradeName))
        {
            return;
        }
        _shownName = gradeName;
        Show(gradeName);
    }

    private void Show(string gradeName)
    {
        ImmutableList<GradeChoice> publishers = _catalog.PublishedAs(gradeName);
        // When AreOneMaterial holds, publishers[0] is read. That relies on it being false for an
        // empty list, because the zero count is only tested afterwards.
        if (GradeLookup.AreOneMaterial(publishers))
        {
            Show(publishers[0], null);
        }
        else if (publishers.Count == 0)
        {
            Show(null, UnlistedGrade.NotInLibrary(gradeName));
        }
        else
        {
            Show(null, UnlistedGrade.SharedName(gradeName));
        }
    }

    /// <summary>
    /// Both are assigned together, so setting one clears the other.
    /// </summary>
    private void Show(GradeChoice? picked, UnlistedGrade? unlisted)
    {
        SelectedGrade = picked;
        Unlisted = unlisted;
    }

    private void OpenList()
    {
        // Each opening starts with an empty search and no library filter.
        SearchQuery = "";
        SelectedSource = null;
        IsListOpen = true;
    }

    private void OnSelectSource(GradeSourceTag tag)
    {
        // Tapping the selected tag again lifts the filter. The All tag carries a null id, so it
        // always lifts it.
        SelectedSource = tag.LibraryId == SelectedSource ? null : tag.LibraryId;
    }

    /// <summary>The more segment opens the list; the unlisted entry and the current grade do
    /// nothing; any other segment selects its grade.</summary>
    private void OnActivateSegment(string value)
    {
        if (value == MoreSegmentValue)
        {
            OpenList();
            return;
        }
        // Re-activating the current grade does not record usage again or raise GradeSelected. An
        // id the catalog no longer finds is ignored.
        if (value == UnlistedSegmentValue || value == SelectedGrade?.Id)
        {
            return;
        }

        GradeChoice? grade = _catalog.Find(value);
        if (grade is not null)
        {
            OnSelectGrade(grade);
        }
    }

    private GradeChoice OnRowAction(GradeChoice grade)
    {
        IsListOpen = false;
        return grade;
    }

    private void OnSelectGrade(GradeChoice grade)
    {
        IsListOpen = false;
        // Usage is recorded before GradeSelected is raised.
        _catalog.RecordUsage(grade.Id);
        // Clearing the tracked name keeps a later catalog change from replacing the user's pick.
        _shownName = null;
        Show(grade, null);
        GradeSelected?.Invoke(grade);
    }

    private ImmutableList<GradeChoice> Matches(string query, ImmutableList<GradeChoice> available, ImmutableList<GradeAlias> aliases)
    {
        string trimmed = query.Trim();
        if (trimmed.Length == 0)
        {
            // A blank query keeps every available grade.
            return available;
        }

        // Name search runs on spaceless text from either side.
        string unspaced = Unspaced(trimmed);
        HashSet<string> aliased = aliases.Select(a => a.GradeName).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The name is compared without spaces and ignoring case, so "s 355" finds "S355". The
        // strength label is compared with the trimmed query as typed, case-sensitive and with
        // spaces kept.
        return available.Where(g =>
            Unspaced(g.Name).Contains(unspaced, StringComparison.OrdinalIgnoreCase) ||
            g.StrengthLabel.Contains(trimmed, StringComparison.Ordinal) ||
            aliased.Contains(g.Name)).ToImmutableList();
    }

    private static string Unspaced(string text) => text.Replace(" ", "");

    private static Func<string, bool>? OpensDesignation(string query)
    {
        string unspaced = Unspaced(query.Trim());
        // Prefix match ignoring spaces and case. A blank query gives null, so no notices or
        // aliases are offered before anything is typed.
        return unspaced.Length == 0 ? null : designation => Unspaced(designation).StartsWith(unspaced, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The recognised designations opening with the query, within the selected library;
    /// a series member resolved from the whole query stands first.</summary>
    private ImmutableList<RecognisedDesignation> MatchingDesignations(string query)
    {
        Func<string, bool>? opens = OpensDesignation(query);
        if (opens is null)
        {
            return ImmutableList<RecognisedDesignation>.Empty;
        }
        IEnumerable<RecognisedDesignation> words = _catalog.RecognisedDesignations()
            .Where(d => SelectedSource is null || d.LibraryId == SelectedSource)
            .Where(d => opens(d.Designation));

        RecognisedDesignation? exact = _catalog.RecognisedSeriesMember(query.Trim());
        return exact is null ? words.ToImmutableList() : [exact, .. words];
    }

    /// <summary>The section order: the built-in frameworks by their own ordering, then the
    /// custom libraries.</summary>
    private static int SectionOrder(MaterialLibrary library) =>
        library.IsBuiltIn ? library.SortOrder : CustomSectionOrder + library.SortOrder;

    /// <summary>A library's own grades, gathered under the section heading.</summary>
    private static IOrderedEnumerable<IGrouping<(int Order, string Id, string Name), GradeChoice>> BySection(IEnumerable<GradeChoice> grades) =>
        grades.GroupBy(g => (Order: SectionOrder(g.Library), Id: g.Library.Id, Name: g.Library.Name)).OrderBy(section => section.Key.Order).ThenBy(section => section.Key.Name, StringComparer.Ordinal);

    private ImmutableList<GradeAlias> MatchingAliases(string query, ImmutableList<GradeChoice> available)
    {
        Func<string, bool>? opens = OpensDesignation(query);
        if (opens is null)
        {
            return ImmutableList<GradeAlias>.Empty;
        }
        // Only aliases naming a grade among those available.
        return _catalog.Aliases()
            .Where(a => opens(a.Designation))
            .Where(a => available.Any(g => string.Equals(g.Name, a.GradeName, StringComparison.OrdinalIgnoreCase)))
            .ToImmutableList();
    }

    /// <summary>The library tags: the tag lifting the filter first, then one per library in
    /// section order, the selected one marked.</summary>
    private ImmutableList<GradeSourceTag> BuildSourceTags(string? selected)
    {
        // Only libraries with at least one grade get a tag.
        IEnumerable<(int Order, string Id, string Name)> libraries = BySection(_catalog.AllGrades()).Select(library => library.Key);
        List<GradeSourceTag> tags = [new GradeSourceTag(null, AllSourcesLabel, selected is null)];
        tags.AddRange(libraries.Select(l => new GradeSourceTag(l.Id, l.Name, l.Id == selected)));
        return tags.ToImmutableList();
    }

    private ImmutableList<GradeListItem> BuildListItems(string query)
    {
        ImmutableList<GradeListItem>.Builder items = ImmutableList.CreateBuilder<GradeListItem>();

        string? source = SelectedSource;
        // Reads the filter and selection from the fields; the combined inputs above only trigger
        // the rebuild.
        ImmutableList<GradeChoice> available = source is null ? _catalog.AllGrades() : _catalog.AllGrades().RemoveAll(g => g.Library.Id != source);

        ImmutableList<GradeAlias> aliases = MatchingAliases(query, available);
        // Notices come first, then aliases, then the grade sections.
        foreach (RecognisedDesignation designation in MatchingDesignations(query))
        {
            items.Add(new GradeListNotice(designation));
        }
        foreach (GradeAlias alias in aliases)
        {
            items.Add(new GradeListAlias(alias));
        }
        foreach (IGrouping<(int Order, string Id, string Name), GradeChoice> section in BySection(Matches(query, available, aliases)))
        {
            List<GradeChoice> grades = section.ToList();
            // Heading details come from the first grade, since every grade in a section shares its
            // library. The last flag is true only for a heading with nothing above it.
            items.Add(new GradeListSection(section.Key.Name, grades[0].Library.Reference, grades.Count, grades[0].Library.Flag?.Code, grades[0].Library.InForce, items.Count == 0));
            foreach (GradeChoice grade in grades)
            {
                items.Add(new GradeListRow(grade, grade.Id == SelectedGrade?.Id, GradeRowActions.For(grade, OffersLibraryActions, EditGradeCommand, DuplicateGradeCommand, RemoveGradeCommand)));
            }
        }
        return items.ToImmutable();
    }

    public ReactiveCommand<Unit, Unit> OpenListCommand { get; }
    public ReactiveCommand<Unit, Unit> CloseListCommand { get; }
    public ReactiveCommand<GradeChoice, Unit> SelectGradeCommand { get; }
    public ReactiveCommand<GradeSourceTag, Unit> SelectSourceCommand { get; }
    public ReactiveCommand<Unit, Unit> CreateCustomGradeCommand { get; }
    /// <summary>A grade row's edit, duplicate and remove actions; each closes the list and passes the grade on.</summary>
    public ReactiveCommand<GradeChoice, GradeChoice> EditGradeCommand { get; }
    public ReactiveCommand<GradeChoice, GradeChoice> DuplicateGradeCommand { get; }
    public ReactiveCommand<GradeChoice, GradeChoice> RemoveGradeCommand { get; }
    public ReactiveCommand<RecognisedDesignation, RecognisedDesignation> DefineRecognisedDesignationCommand { get; }
    /// <summary>Activating a quick-access segment — the grade just chosen, a pinned grade, the
    /// row opening the list, or a designation the programme used that no library offers.</summary>
    public ReactiveCommand<string, Unit> ActivateSegmentCommand { get; }

    /// <summary>Raised after the user selects a grade; its usage is recorded first.</summary>
    public event Action<GradeChoice>? GradeSelected;

    public void Dispose() => _subscriptions.Dispose();
}
