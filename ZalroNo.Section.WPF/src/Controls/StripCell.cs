using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// One cell of the adequacy strip — a <see cref="Button"/>, so it carries its own focus rim
/// and its own keyboard pressing. Its look comes from its data: a title and detail, a
/// <see cref="Figure"/> with a static <see cref="FigureMark"/>, a status <see cref="Mark"/>,
/// a demand:capacity bar and a utilization <see cref="Band"/>. <see cref="Note"/> is the
/// infeasibility note; <see cref="Caption"/> is the secondary label (a why, or a figure's axis note).
/// </summary>
public sealed class StripCell : Button
{
    /// <summary>What the questionnaire item asks.</summary>
    public static readonly DependencyProperty TitleProperty = Text(nameof(Title));

    /// <summary>The item's key word.</summary>
    public static readonly DependencyProperty DetailProperty = Text(nameof(Detail));

    /// <summary>The cell's figure — a number, or a word for a decision the engine could not make.</summary>
    public static readonly DependencyProperty FigureProperty =
        DependencyProperty.Register(
            nameof(Figure),
            typeof(string),
            typeof(StripCell),
            new PropertyMetadata(default, static (cell, _) => ((StripCell)cell).Classify()));

    /// <summary>A static mark shown beside the figure.</summary>
    public static readonly DependencyProperty FigureMarkProperty = Text(nameof(FigureMark));

    /// <summary>Why the figure is what it is.</summary>
    public static readonly DependencyProperty NoteProperty = Text(nameof(Note));

    /// <summary>A row's secondary label — a why, or a figure's axis note.</summary>
    public static readonly DependencyProperty CaptionProperty = Text(nameof(Caption));

    /// <summary>The cell's status mark.</summary>
    public static readonly DependencyProperty MarkProperty =
        DependencyProperty.Register(nameof(Mark), typeof(StatusMark), typeof(StripCell), new PropertyMetadata(new StatusMark.None()));

    /// <summary>Whether this cell's check decided against the member.</summary>
    public static readonly DependencyProperty FailsProperty = Flag(nameof(Fails), false);

    /// <summary>False for a cell showing what a step outside the chain answers.</summary>
    public static readonly DependencyProperty IsMeasuredProperty =
        DependencyProperty.Register(
            nameof(IsMeasured),
            typeof(bool),
            typeof(StripCell),
            new PropertyMetadata(true, static (cell, _) => ((StripCell)cell).Classify()));

    /// <summary>
    /// Only this key can set FigureIsWord, and only Classify uses it, so the flag follows Figure
    /// and IsMeasured alone.
    /// </summary>
    private static readonly DependencyPropertyKey FigureIsWordKey =
        DependencyProperty.RegisterReadOnly(
            nameof(FigureIsWord),
            typeof(bool),
            typeof(StripCell),
            new PropertyMetadata(false));

    /// <summary>Whether a cell's figure is a decision the engine could not make — such a cell
    /// surfaces a badge rather than a number.</summary>
    public static readonly DependencyProperty FigureIsWordProperty = FigureIsWordKey.DependencyProperty;

    /// <summary>Whether a gate reports a safety-factor line.</summary>
    public static readonly DependencyProperty HasBarProperty = Flag(nameof(HasBar), true);

    /// <summary>Whether the caption is the cell's primary (status, infeasibility) label.</summary>
    public static readonly DependencyProperty CaptionIsPrimaryProperty = Flag(nameof(CaptionIsPrimary), false);

    /// <summary>Whether the cell is the one in the level column that applies.</summary>
    public static readonly DependencyProperty IsSelectedProperty = Flag(nameof(IsSelected), false);

    /// <summary>Demand:capacity, for the bar.</summary>
    public static readonly DependencyProperty FractionProperty =
        DependencyProperty.Register(nameof(Fraction), typeof(double), typeof(StripCell), new PropertyMetadata(0.0));

    /// <summary>The utilization band.</summary>
    public static readonly DependencyProperty BandProperty =
        DependencyProperty.Register(nameof(Band), typeof(UtilizationBand), typeof(StripCell), new PropertyMetadata(default(UtilizationBand)));

    /// <summary>What the questionnaire item asks.</summary>
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>The item's key word.</summary>
    public string Detail
    {
        get => (string)GetValue(DetailProperty);
        set => SetValue(DetailProperty, value);
    }

    /// <summary>The cell's figure.</summary>
    public string Figure
    {
        // Setting Figure reclassifies it through the property's change callback.
        get => (string)GetValue(FigureProperty);
        set => SetValue(FigureProperty, value);
    }

    /// <summary>A static mark shown beside the figure.</summary>
    public string FigureMark
    {
        get => (string)GetValue(FigureMarkProperty);
        set => SetValue(FigureMarkProperty, value);
    }

    /// <summary>Why the figure is what it is.</summary>
    public string Note
    {
        get => (string)GetValue(NoteProperty);
        set => SetValue(NoteProperty, value);
    }

    /// <summary>A row's secondary label.</summary>
    public string Caption
    {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    /// <summary>The cell's status mark.</summary>
    public StatusMark Mark
    {
        // The default StatusMark.None instance is stored in the metadata, so every cell without
        // its own Mark shares that one object.
        get => (StatusMark)GetValue(MarkProperty);
        set => SetValue(MarkProperty, value);
    }

    /// <summary>Whether this cell's check decided against the member.</summary>
    public bool Fails
    {
        get => (bool)GetValue(FailsProperty);
        set => SetValue(FailsProperty, value);
    }

    /// <summary>False for a cell showing what a step outside the chain answers.</summary>
    public bool IsMeasured
    {
        // Defaults to true. A change here also reclassifies the figure, since an unmeasured cell
        // never counts its figure as a word.
        get => (bool)GetValue(IsMeasuredProperty);
        set => SetValue(IsMeasuredProperty, value);
    }

    /// <summary>Whether the figure is a word rather than a number.</summary>
    public bool FigureIsWord => (bool)GetValue(FigureIsWordProperty);

    /// <summary>Whether a gate reports a safety-factor line.</summary>
    public bool HasBar
    {
        get => (bool)GetValue(HasBarProperty);
        set => SetValue(HasBarProperty, value);
    }

    /// <summary>Whether the caption is the cell's primary label.</summary>
    public bool CaptionIsPrimary
    {
        get => (bool)GetValue(CaptionIsPrimaryProperty);
        set => SetValue(CaptionIsPrimaryProperty, value);
    }

    /// <summary>Whether the cell is the one in the level column that applies.</summary>
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>Demand:capacity, for the bar.</summary>
    public double Fraction
    {
        // The default is the double 0.0. A default of any other type would make the registration
        // throw.
        get => (double)GetValue(FractionProperty);
        set => SetValue(FractionProperty, value);
    }

    /// <summary>The utilization band.</summary>
    public UtilizationBand Band
    {
        get => (UtilizationBand)GetValue(BandProperty);
        set => SetValue(BandProperty, value);
    }

    /// <summary>Whether <see cref="Figure"/> is a word rather than a number — it holds a letter.</summary>
    private void Classify()
    {
        // Any letter makes the figure a word, while "0.87" stays a number. A null figure is not a
        // word, and with IsMeasured false the result is always false. Classify runs only on a
        // change, so a new cell keeps the registered false until Figure or IsMeasured changes.
        SetValue(FigureIsWordKey, IsMeasured && (Figure?.Any(char.IsLetter) ?? false));
    }

    /// <summary>
    /// A string property with a null default and no change callback, for labels that need no
    /// classification.
    /// </summary>
    private static DependencyProperty Text(string name)
        => DependencyProperty.Register(name, typeof(string), typeof(StripCell), new PropertyMetadata(default(string?)));

    /// <summary>
    /// A bool property with the given default and no change callback.
    /// </summary>
    private static DependencyProperty Flag(string name, bool initial)
        => DependencyProperty.Register(name, typeof(bool), typeof(StripCell), new PropertyMetadata(initial));
}
