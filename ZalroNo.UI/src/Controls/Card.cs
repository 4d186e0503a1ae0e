/*
 * Builds a themed card in code: the constructor makes a template whose Border, with corners of
 * radius 6, takes fill, edge brush, edge thickness and padding from the card itself through
 * template bindings around a ContentPresenter. Kind drives only the edge thickness, set by
 * ApplyKind from the constructor and on each Kind change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

/// <summary>
/// A rounded surface holding one piece of content. A <see cref="CardKind.Raised"/> card draws the card fill and
/// its edge; a <see cref="CardKind.Plain"/> card the fill alone.
/// </summary>
public class Card : ContentControl
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(CardKind), typeof(Card), new PropertyMetadata(CardKind.Raised, (d, _) => ((Card)d).ApplyKind()));

    public CardKind Kind
    {
        get => (CardKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    public Card()
    {
        Padding = new Thickness(12);
        // Resource references follow later changes to these brush keys, so a theme swap recolours
        // the card.
        SetResourceReference(BackgroundProperty, "CardBackgroundFillColorDefaultBrush");
        SetResourceReference(BorderBrushProperty, "CardStrokeColorDefaultBrush");
        var chrome = new FrameworkElementFactory(typeof(Border));
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
        chrome.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding(nameof(Background)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        chrome.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding(nameof(BorderBrush)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        chrome.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding(nameof(BorderThickness)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        chrome.SetBinding(Border.PaddingProperty, new System.Windows.Data.Binding(nameof(Padding)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
        chrome.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        Template = new ControlTemplate(typeof(Card)) { VisualTree = chrome };
        // The default Raised value raises no change callback, so the first thickness is set here.
        ApplyKind();
    }

    /// <summary>
    /// A local assignment, so a thickness set earlier by a caller is replaced whenever Kind
    /// changes; Plain gives 0, hiding the edge.
    /// </summary>
    private void ApplyKind() => BorderThickness = Kind == CardKind.Raised ? new Thickness(1) : new Thickness(0);
}
