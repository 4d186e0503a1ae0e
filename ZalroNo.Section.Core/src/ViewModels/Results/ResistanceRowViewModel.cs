/*
 * One result row in a capacity block: a named resistance with its clause, a value text, an
 * assumption and, when there is one, a derivation popup. Rows are built only through the static
 * factories. Reported either takes a value that is already formatted, or takes a CalcValue, whose
 * headline becomes the value and whose expression becomes the popup. NotEvaluated and
 * NotImplemented give text-only rows. A published comparison, when supplied, fills three extra
 * lines beside the self-derived value. The popup opens through TogglePopup, and Dispose raises
 * Disposed once.
 */
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;

using ReactiveUI.SourceGenerators;

using UnitsNet;

namespace ZalroNo.Section.Core.ViewModels.Results;

public sealed partial class ResistanceRowViewModel : CapacityBlockRowViewModel, IDisposable, ZalroNo.UI.INotifyDisposed
{
    [Reactive]
    private bool _isAnyPopupOpen;

    private bool _disposed;

    private ResistanceRowViewModel(string name, string clause, string value, string assumption,
        PopupContent? derivation, PublishedResistanceComparison? published = null)
    {
        Name = name;
        ClauseReference = ResultText.Clause(clause);
        // Both references are built from the same clause, so they always hold the same text.
        Ec2Reference = ResultText.Clause(clause);
        Value = value;
        Assumption = assumption;
        Derivation = derivation;

        // Without a comparison, the three published lines stay null.
        if (published is not null)
        {
            (PublishedResistance, PublishedResistanceSource, PublishedResistanceDivergence) =
                PublishedResistanceProjection.Lines(published);
        }
    }

    public string Name { get; }
    public string ClauseReference { get; }
    public string Ec2Reference { get; }
    public string Value { get; }
    /// <summary>
    /// The value is treated as a formula exactly when a derivation popup backs it.
    /// </summary>
    public bool ValueIsFormula => HasDerivation;
    public string Assumption { get; }
    public PopupContent? Derivation { get; }

    public bool HasDerivation => Derivation is not null;

    /// <summary>
    /// The section's published resistance, set only on the bending row
    /// when one is configured. Sourced and distinct from
    /// <see cref="Value"/>, which is the self-derived figure.
    /// </summary>
    public string? PublishedResistance { get; }

    /// <summary>The published resistance's summary and notes.</summary>
    public string? PublishedResistanceSource { get; }

    /// <summary>
    /// Whether the published and self-derived resistances agree, and by
    /// how much. Drawn only where the two differ.
    /// </summary>
    public string? PublishedResistanceDivergence { get; }

    [ReactiveCommand]
    private void TogglePopup()
    {
        // Does nothing when a popup is already open or there is nothing to show. The command only
        // opens the popup and never closes it.
        if (IsAnyPopupOpen || !HasDerivation)
        {
            return;
        }

        IsAnyPopupOpen = true;
    }

    public event EventHandler? Disposed;
    public void Dispose()
    {
        // A second call returns early, so subscribers see Disposed at most once. No other
        // resources are released.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Disposed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A figure the package reports as an already formatted value, with
    /// its derivation when there is one.
    /// </summary>
    internal static ResistanceRowViewModel Reported(string name, string clause, string value,
        string assumption, PopupContent? derivation, PublishedResistanceComparison? published = null) =>
        new ResistanceRowViewModel(name, clause, value, assumption, derivation, published);

    /// <summary>
    /// The popup uses the row name as its metadata clause and the clause as its reference. When a
    /// verification is passed, it replaces the description, which is then sent as empty.
    /// </summary>
    internal static ResistanceRowViewModel Reported<T>(string name, string clause, CalcValue<T> figure,
        string assumption, string symbol, string description = "", PublishedResistanceComparison? published = null,
        PopupVerification? verification = null)
        where T : IQuantity =>
        Reported(name, clause, DesignCheckHeadlineValueProjection.Headline(figure), assumption,
            PopupBuilder.BuildContent(figure.Expr, /*metadataClause:*/name, /*metadataSymbol:*/symbol,
                reference: clause, resultTitle: name, inputsTitle: "Inputs",
                description: verification is null ? description : "", verification: verification),
            published);

    /// <summary>
    /// The reason goes into the assumption slot. With no derivation, the popup cannot open.
    /// </summary>
    internal static ResistanceRowViewModel NotEvaluated(string name, string clause, string reason) =>
        new ResistanceRowViewModel(name, clause, "Not evaluated", reason, derivation: null);

    /// <summary>
    /// Left with an empty assumption and no derivation, so only the value text explains the row.
    /// </summary>
    internal static ResistanceRowViewModel NotImplemented(string name, string clause) =>
        new ResistanceRowViewModel(
            name, clause,
            value: "Not implemented",
            assumption: "",
            derivation: null);
}
