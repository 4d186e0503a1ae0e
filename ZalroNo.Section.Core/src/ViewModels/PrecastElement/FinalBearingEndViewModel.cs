using System.Collections.Immutable;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Services;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A bearing end once the bearing is final: its support material, bedding and fill,
/// and the words for what each choice leaves owed.
/// </summary>
/// <remarks>
/// Beside the choices it shows the section with the filled cores drawn.
/// </remarks>
public sealed partial class FinalBearingEndViewModel : ReactiveObject
{
    /// <summary>Every built-in concrete grade, the support and the fill offering each one.</summary>
    private static readonly ImmutableArray<ConcreteGrade> LibraryGrades =
        [.. BuiltInMaterialLibraries.Eurocode.Grades.Select(grade => grade.Grade)];

    /// <summary>Every support kind offered, in the order shown.</summary>
    private static readonly ImmutableArray<SupportDraft> SupportKinds =
    [
        new SupportDraft.NotStated(),
        new SupportDraft.Steel(),
        new SupportDraft.Concrete(null, null, null),
        new SupportDraft.Brickwork(null),
    ];

    /// <summary>Sets how the support meets the unit above.</summary>
    private static readonly ImmutableArray<BeddingDraft> BeddingKinds =
    [
        new BeddingDraft.NotStated(),
        new BeddingDraft.Dry(),
        new BeddingDraft.Bedded(null),
    ];

    /// <summary>The grid the bearing's edits go to.</summary>
    private readonly StageGridViewModel _grid;

    /// <summary>The support as it stands; a choice not yet complete in here.</summary>
    private SupportDraft _support = new SupportDraft.NotStated();

    /// <summary>How the support meets the unit above, as it stands.</summary>
    private BeddingDraft _bedding = new BeddingDraft.NotStated();

    /// <summary>The concrete fill as it stands, part choices included.</summary>
    private FillDraft _fill = new(0, null, null);

    /// <summary>The bearing last shown; null until one is shown.</summary>
    private PrecastBearing? _shown;

    /// <summary>The cores the shown section holds; the filled cores may not exceed them.</summary>
    private int _cores;

    /// <summary>The shown section; the fill preview is drawn on it.</summary>
    private GeometryState? _section;


    internal FinalBearingEndViewModel(BearingEnd end, StageGridViewModel grid)
    {
        End = end;
        _grid = grid;

        Heading = StageGridCopy.EndLabel(end);
        EndHeading = StageGridCopy.EndHeading(end);
    }


    /// <summary>Shows the stored bearing on the given section, reloading each part the bearing changed.</summary>
    internal void Show(PrecastBearing stored, GeometryState section)
    {
        // The section is kept so that later fill edits can redraw the preview without a fresh
        // Show.
        _section = section;
        // The core count bounds the FilledCores setter. On a section with no cores, any fill of
        // one core or more is refused.
        _cores = section.CoreCount();
        // Only a hollow-core section offers fill. A solid section counts no cores to fill.
        OffersFill = section is HollowCoreGeometryState;

        // A stored part is reloaded into its draft only when it differs from the bearing last
        // shown. This way an unfinished choice, such as a concrete support still without a grade,
        // survives a re-show, because the bearing sent back kept the stored material in its place.
        if (_shown == null || stored.Material != _shown.Material)
        {
            _support = SupportDraft.Of(stored.Material);
        }

        if (_shown == null || stored.Bedding != _shown.Bedding)
        {
            _bedding = BeddingDraft.Of(stored.Bedding);
        }

        var fillLoaded = _shown == null || stored.Fill != _shown.Fill;
        if (fillLoaded)
        {
            _fill = FillDraft.Of(stored.Fill);
        }

        // This must be set before Render and before any edit, because Draft sends nothing while no
        // bearing has been shown.
        _shown = stored;

        // The preview is redrawn on every Show because the section may have changed even when the
        // fill did not.
        CoreFillPreview = CoreFillDrawing.Of(section, _fill.Cores);

        // The wheel only takes a stored strength that exists. A value turned while brickwork is
        // not the stored support stays on the wheel.
        if (_support is SupportDraft.Brickwork brickwork
            && brickwork.Strength_MPa is { } brickworkWheel)
        {
            this.RaiseAndSetIfChanged(ref _brickworkStrength, brickworkWheel, nameof(BrickworkStrength));
        }

        if (_bedding is BeddingDraft.Bedded bedded
            && bedded.Strength_MPa is { } bedWheel)
        {
            this.RaiseAndSetIfChanged(ref _beddingStrength, bedWheel, nameof(BeddingStrength));
        }

        // These two properties read straight from the fill draft and have no field of their own.
        // They are raised only when the draft was actually reloaded.
        if (fillLoaded)
        {
            this.RaisePropertyChanged(nameof(FilledCores));
            this.RaisePropertyChanged(nameof(FillLength));
        }

        Render(stored);
    }

    /// <summary>
    /// Takes the fill's choice, redraws the fill preview and puts the choice on the bearing.
    /// </summary>
    private void DraftFill(FillDraft fill)
    {
        _fill = fill;

        if (_section is { } section)
        {
            CoreFillPreview = CoreFillDrawing.Of(section, fill.Cores);
        }

        // The current support and bedding go along so that the bearing sent carries the new fill
        // beside them.
        Draft(_support, _bedding);
    }

    /// <summary>
    /// Puts the choice on the bearing, each unfinished part keeping the stored one,
    /// and repaints around the change.
    /// </summary>
    private void Draft(SupportDraft support, BeddingDraft bedding)
    {
        _support = support;
        _bedding = bedding;

        // Before the first Show there is no bearing to build on. The drafts are kept, but nothing
        // goes to the grid.
        if (_shown is not { } stored)
        {
            return;
        }

        // The words come from the bearing last shown, while the lists and marks come from the
        // drafts just taken.
        Render(stored);

        // Each part that is still unfinished (its draft gives null) keeps the stored part. The
        // fill is read from the field when the grid builds the bearing, but support and bedding
        // are the values passed in here.
        _grid.EditFinalBearing(End, () => new PrecastBearing
        {
            Material = support.ToMaterial() ?? stored.Material,
            Bedding = bedding.ToBedding() ?? stored.Bedding,
            Fill = _fill.ToFill() ?? stored.Fill,
        });
    }

    /// <summary>Repaints the words, the lists and each one's mark around the bearing given.</summary>
    private void Render(PrecastBearing stored)
    {
        Summary = StageGridCopy.BearingSummary(stored);

        SupportAlone = Summary == "Not stated" ? Summary : StageGridCopy.Material(stored.Material);

        // Only the first unfinished part is named, in this order: fill, then bedding, then
        // support. A finished fill, dry bedding and an unfinished concrete support therefore give
        // the concrete message.
        var fillFinished = _fill.ToFill() is not null;

        // The first part still unfinished names what is owed; otherwise the bearing in full
        Detail = !fillFinished
            ? StageGridCopy.FillUnfinished(End)
            : _bedding is BeddingDraft.Bedded { Strength_MPa: null }
                ? StageGridCopy.BeddingUnfinished(End)
                : _support switch
                {
                    SupportDraft.Concrete concrete => concrete.ToMaterial() is null
                        ? StageGridCopy.ConcreteSupportUnfinished(End)
                        : StageGridCopy.BearingInFull(End, stored),
                    SupportDraft.Brickwork brickwork => brickwork.ToMaterial() is null
                        ? StageGridCopy.BrickworkSupportUnfinished(End)
                        : StageGridCopy.BearingInFull(End, stored),
                    SupportDraft.NotStated or SupportDraft.Steel => StageGridCopy.BearingInFull(End, stored),
                };

        // This is read from the stored bearing, not the drafts, so an unfinished draft does not
        // clear the mark.
        IsMissing = stored.Material is PrecastSupportMaterial.NotStated || stored.Bedding is PrecastBedding.NotStated;

        IsConcrete = _support is SupportDraft.Concrete;
        IsBrickwork = _support is SupportDraft.Brickwork;
        IsBedded = _bedding is BeddingDraft.Bedded;
        HasFill = _fill.Cores > 0;

        // A fill grade the library no longer carries stays offered, first
        var fillGrade = _fill.Grade;
        // If the fill's grade is not in the library, it is offered first. For example, three
        // library grades plus a fill grade outside them give four options, with the fill's grade
        // first and marked.
        var offeredFill = fillGrade is not null && !LibraryGrades.Contains(fillGrade)
            ? LibraryGrades.Insert(0, fillGrade)
            : LibraryGrades;
        FillGrades = [.. offeredFill.Select(offered => new ConcreteGradeOption(offered, offered == _fill.Grade))];

        // Every kind of support with this one's mark, in the order the surface offers them
        Supports = [.. SupportKinds.Select(kind => new SupportChoice(kind, kind.GetType() == _support.GetType()))];
        // Marks are compared by kind, not by value. A draft carrying data, such as a bedded
        // strength, never equals the blank template in the list.
        Beddings = [.. BeddingKinds.Select(kind => new BeddingChoice(kind, kind.GetType() == _bedding.GetType()))];

        // Every library grade, the unit's own grade with them when the library no longer
        // carries it, its mark on the support's own grade
        var grade = (_support as SupportDraft.Concrete)?.Grade;
        // The same holds for the support's grade. When the support is not concrete, the grade is
        // null and no option is marked.
        var offeredGrades = grade is not null && !LibraryGrades.Contains(grade)
            ? LibraryGrades.Insert(0, grade)
            : LibraryGrades;
        Grades = [.. offeredGrades.Select(offered => new ConcreteGradeOption(offered, offered == grade))];

        // Each detail's word with this one's mark, where the support has one
        Reinforcements = [.. new[] { SupportReinforcement.Reinforced, SupportReinforcement.Plain }
            .Select(offered => new ReinforcementChoice(
                offered,
                offered == (_support as SupportDraft.Concrete)?.Reinforcement))];
        // When the support is not concrete, both comparisons are against null, so neither word is
        // marked.
        Castings = [.. new[] { SupportCasting.Precast, SupportCasting.CastInSitu }
            .Select(offered => new CastingChoice(
                offered,
                offered == (_support as SupportDraft.Concrete)?.Casting))];
    }

    /// <summary>Picks the support's kind, the strength turned continuing where it can.</summary>
    [ReactiveCommand]
    private void ChooseSupport(SupportChoice choice)
    {
        // Picking the kind already held is ignored. Otherwise a partly filled concrete or
        // brickwork draft would be replaced by the blank template.
        if (choice.Draft.GetType() == _support.GetType())
        {
            return;
        }

        // A concrete pick starts from the template with grade, reinforcement and casting all null.
        _support = choice.Draft switch
        {
            // A compression wheel already turned stays turned
            SupportDraft.Brickwork => new SupportDraft.Brickwork(_brickworkStrength),

            SupportDraft.NotStated or SupportDraft.Steel or SupportDraft.Concrete => choice.Draft,
        };

        Draft(_support, _bedding);
    }

    /// <summary>Picks the grade of the concrete support.</summary>
    [ReactiveCommand]
    private void ChooseGrade(ConcreteGradeOption option)
    {
        // This only acts on a concrete support. Choosing the grade already held sends nothing.
        if (_support is SupportDraft.Concrete { Grade: var grade } concrete && grade != option.Grade)
        {
            Draft(concrete with { Grade = option.Grade }, _bedding);
        }
    }

    /// <summary>Picks whether the concrete support is reinforced.</summary>
    [ReactiveCommand]
    private void ChooseReinforcement(ReinforcementChoice choice)
    {
        if (_support is SupportDraft.Concrete { Reinforcement: var detail } concrete
            && detail != choice.Reinforcement)
        {
            Draft(concrete with { Reinforcement = choice.Reinforcement }, _bedding);
        }
    }

    /// <summary>Picks the concrete support's casting.</summary>
    [ReactiveCommand]
    private void ChooseCasting(CastingChoice choice)
    {
        if (_support is SupportDraft.Concrete { Casting: var casting } concrete
            && casting != choice.Casting)
        {
            Draft(concrete with { Casting = choice.Casting }, _bedding);
        }
    }

    /// <summary>Picks the concrete fill's grade.</summary>
    [ReactiveCommand]
    private void ChooseFillGrade(ConcreteGradeOption option)
    {
        if (_fill.Grade != option.Grade)
        {
            DraftFill(_fill with { Grade = option.Grade });
        }
    }

    /// <summary>Picks the bedding, the strength turned continuing where it can.</summary>
    [ReactiveCommand]
    private void ChooseBedding(BeddingChoice choice)
    {
        if (choice.Draft.GetType() == _bedding.GetType())
        {
            return;
        }

        var bedding = choice.Draft switch
        {
            // A compression wheel already turned stays turned
            BeddingDraft.Bedded => new BeddingDraft.Bedded(_beddingStrength),

            BeddingDraft.NotStated or BeddingDraft.Dry => choice.Draft,
        };

        Draft(_support, bedding);
    }

    /// <summary>The end; addresses every edit the bearing takes.</summary>
    public BearingEnd End { get; }

    /// <summary>The end's card heading.</summary>
    public string Heading { get; }

    /// <summary>The end's heading, as the stage grid words it.</summary>
    public string EndHeading { get; }

    /// <summary>Heads the sections of bearing design; the bedding beside it.</summary>
    public string SupportHeading => "Support";

    /// <summary>Heads the sections of bearing design; the support above it.</summary>
    public string BeddingHeading => "Bedding";

    /// <summary>Labels the brickwork support's design strength.</summary>
    public string BrickworkStrengthLabel => "Design strength, MPa";

    /// <summary>Labels the bedding's own design strength.</summary>
    public string BeddingStrengthLabel => "Bedding strength, MPa";

    /// <summary>Heads the section of fill; the one choice it makes, how many cores it pours.</summary>
    public string FilledCoresHeading => "Filled cores";

    /// <summary>Names the fill's whole-number choice.</summary>
    public string FilledCoresLabel => "Number of cores filled";

    /// <summary>Names the fill's length in millimetres.</summary>
    public string FillLengthLabel => "Fill length from the slab end, mm";

    /// <summary>Heads the section of fill; its grade, the concrete the library offers.</summary>
    public string FillGradeHeading => "Fill concrete";

    /// <summary>Heads the support's own material; the library offers every concrete grade.</summary>
    public string GradeHeading => "Grade";

    /// <summary>The support's one further detail; reinforced or plain.</summary>
    public string ReinforcementHeading => "Reinforcement";

    /// <summary>The support's one further detail, the other way; the casting the unit was put to.</summary>
    public string CastingHeading => "Casting";

    /// <summary>The stored bearing in a line.</summary>
    [Reactive]
    private string _summary = "Not stated";

    /// <summary>The support's material alone, or the summary while nothing is stated.</summary>
    [Reactive]
    private string _supportAlone = "Not stated";

    /// <summary>What the bearing still owes, or the bearing in full.</summary>
    [Reactive]
    private string _detail = "";

    /// <summary>True while the stored bearing's support or bedding is not stated.</summary>
    [Reactive]
    private bool _isMissing = true;

    /// <summary>Whether the support is concrete.</summary>
    [Reactive]
    private bool _isConcrete;

    /// <summary>Whether the support is brickwork.</summary>
    [Reactive]
    private bool _isBrickwork;

    /// <summary>Whether the support is bedded.</summary>
    [Reactive]
    private bool _isBedded;

    /// <summary>Every support kind, its mark on the one ticked.</summary>
    [Reactive]
    private ImmutableArray<SupportChoice> _supports = [];

    /// <summary>The library grades, their mark on the concrete support's own.</summary>
    [Reactive]
    private ImmutableArray<ConcreteGradeOption> _grades = [];

    /// <summary>Reinforced or plain, their mark on the concrete support's own.</summary>
    [Reactive]
    private ImmutableArray<ReinforcementChoice> _reinforcements = [];

    /// <summary>Precast or cast in, their mark on the one taken.</summary>
    [Reactive]
    private ImmutableArray<CastingChoice> _castings = [];

    /// <summary>Every kind of bedding, its mark on the one ticked.</summary>
    [Reactive]
    private ImmutableArray<BeddingChoice> _beddings = [];

    /// <summary>True once any core is filled.</summary>
    [Reactive]
    private bool _hasFill;

    /// <summary>True only for the hollow unit; the solid has no cores to fill.</summary>
    [Reactive]
    private bool _offersFill = true;

    /// <summary>The library grades beside the fill's own, its mark on the one the fill was cast to.</summary>
    [Reactive]
    private ImmutableArray<ConcreteGradeOption> _fillGrades = [];

    /// <summary>Why the last number of filled cores was refused; null once one is taken.</summary>
    [Reactive]
    private string? _filledCoresRefusal;

    /// <summary>The section with the fill's cores filled, redrawn on every change of the fill.</summary>
    [Reactive]
    private CoreFillDrawing? _coreFillPreview;


    /// <summary>The number of cores filled; more than the section holds is refused.</summary>
    public double? FilledCores
    {
        get => _fill.Cores;
        set
        {
            // Null, NaN and anything below 1 become 0 cores, so 0.6 gives 0. From 1 upward the
            // value is rounded to the nearest whole number with Math.Round's default midpoint
            // rule, so 2.6 gives 3 and 2.5 gives 2.
            var cores = value is >= 1 ? (int)Math.Round(value.Value) : 0;

            // One core too many is refused before the draft is asked a thing
            if (cores > _cores)
            {
                // The refusal is worded with the count asked for, the section's count and the
                // count still kept.
                FilledCoresRefusal = StageGridCopy.MoreFilledThanCores(cores, _cores, _fill.Cores);
                // The entry is raised again so that it shows the kept count instead of the refused
                // one.
                this.RaisePropertyChanged(nameof(FilledCores));

                return;
            }

            // Any accepted entry clears the last refusal, even one that leaves the count
            // unchanged.
            FilledCoresRefusal = null;

            // An entry that rounds to the count held sends nothing. For example, 3.2 with 3 held
            // is not sent.
            if (cores == _fill.Cores)
            {
                return;
            }

            DraftFill(_fill with { Cores = cores });

            // The entry is steered back to the whole number taken
            this.RaisePropertyChanged(nameof(FilledCores));
        }
    }

    /// <summary>The fill's length from the slab end in millimetres; null while unset.</summary>
    public double? FillLength
    {
        get => _fill.Length_mm;
        set
        {
            if (value == _fill.Length_mm)
            {
                return;
            }

            // The length is taken as given, with no bound. Null leaves the fill without a length,
            // which makes it unfinished.
            DraftFill(_fill with { Length_mm = value });

            // The entry is raised so that it reads back the draft's value.
            this.RaisePropertyChanged(nameof(FillLength));
        }
    }

    /// <summary>The brickwork support's design compression strength in megapascal; null while the wheel is unturned.</summary>
    public double? BrickworkStrength
    {
        get => _brickworkStrength;
        set
        {
            // An unchanged value returns early so that no draft is sent.
            if (value == _brickworkStrength)
            {
                return;
            }

            // The wheel is held even while the support is not brickwork. A later brickwork pick in
            // ChooseSupport takes this value.
            this.RaiseAndSetIfChanged(ref _brickworkStrength, value);

            if (_support is SupportDraft.Brickwork)
            {
                Draft(new SupportDraft.Brickwork(value), _bedding);
            }
        }
    }

    /// <summary>The bedding's design compression strength in megapascal; null while the wheel is unturned.</summary>
    public double? BeddingStrength
    {
        get => _beddingStrength;
        set
        {
            if (value == _beddingStrength)
            {
                return;
            }

            // The wheel is held even while the bedding is not bedded, so a later bedded pick
            // starts from it.
            this.RaiseAndSetIfChanged(ref _beddingStrength, value);

            if (_bedding is BeddingDraft.Bedded)
            {
                Draft(_support, new BeddingDraft.Bedded(value));
            }
        }
    }

    /// <summary>
    /// These fields are outside the drafts so that a turned wheel outlives switching the kind away
    /// and back.
    /// </summary>
    private double? _brickworkStrength;
    private double? _beddingStrength;
}

// SupportChoice, ReinforcementChoice, CastingChoice, ConcreteGradeOption and BeddingChoice are the records in Choices.cs
// and ConcreteGradeOption.cs.
