/*
 * A WPF templated control that keeps the text of one result row (label, formula, up to three
 * values, unit, notes and info content) in dependency properties. When its template is applied, it
 * finds the value buttons and the info toggle by part name and gives them automation ids built
 * from the row's own id. It also binds each value button's accessible name to the label, formula,
 * that button's value and the unit through a shared one-way converter. The formula is stripped of
 * TeX-style commands, braces and spaces to give a plain symbol for that name. Two inheriting
 * attached properties let an ancestor set label width and detail placement once for every row
 * beneath it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Labelled output row showing a formula, up to three values and a unit,
/// with optional info content.
/// </summary>
[ContentProperty(nameof(InfoContent))]
public sealed class OutputRow : Control
{
    /// <summary>
    /// Attached and inherited, so a value set on a container flows down to every descendant row
    /// unless a nearer element overrides it; the default of NaN is what a row reads when no
    /// ancestor sets it.
    /// </summary>
    public static readonly DependencyProperty LabelWidthProperty =
        DependencyProperty.RegisterAttached(
            "LabelWidth",
            typeof(double),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Also attached and inherited like LabelWidth; rows read false unless some ancestor sets it.
    /// </summary>
    public static readonly DependencyProperty DetailBelowLabelProperty =
        DependencyProperty.RegisterAttached(
            "DetailBelowLabel",
            typeof(bool),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static double GetLabelWidth(DependencyObject element)
    {
        // The result is unboxed without a check, which is sound because registration fixes the
        // type as double; a null element throws.
        return (double)element.GetValue(LabelWidthProperty);
    }

    public static void SetLabelWidth(DependencyObject element, double value)
    {
        element.SetValue(LabelWidthProperty, value);
    }

    public static bool GetDetailBelowLabel(DependencyObject element)
    {
        return (bool)element.GetValue(DetailBelowLabelProperty);
    }

    public static void SetDetailBelowLabel(DependencyObject element, bool value)
    {
        element.SetValue(DetailBelowLabelProperty, value);
    }

    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(
            nameof(Label),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty LabelCodeProperty =
        DependencyProperty.Register(
            nameof(LabelCode),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty FormulaProperty =
        DependencyProperty.Register(
            nameof(Formula),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(
            nameof(Value),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SecondaryValueProperty =
        DependencyProperty.Register(
            nameof(SecondaryValue),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty TertiaryValueProperty =
        DependencyProperty.Register(
            nameof(TertiaryValue),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty IsCompactProperty =
        DependencyProperty.Register(
            nameof(IsCompact),
            typeof(bool),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register(
            nameof(Unit),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SourceProperty =
        DependencyProperty.Register(
            nameof(Source),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Marked as the ContentProperty, so child content written inside an OutputRow element in XAML
    /// is stored here.
    /// </summary>
    public static readonly DependencyProperty InfoContentProperty =
        DependencyProperty.Register(
            nameof(InfoContent),
            typeof(object),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Unlike the string properties, this defaults to Derivation rather than null.
    /// </summary>
    public static readonly DependencyProperty InfoKindProperty =
        DependencyProperty.Register(
            nameof(InfoKind),
            typeof(OutputRowInfoKind),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(OutputRowInfoKind.Derivation));

    public static readonly DependencyProperty InfoToolTipProperty =
        DependencyProperty.Register(
            nameof(InfoToolTip),
            typeof(string),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(null));

    /// <summary>
    /// Defaults to true, so copying stays on unless a row turns it off.
    /// </summary>
    public static readonly DependencyProperty CopyEnabledProperty =
        DependencyProperty.Register(
            nameof(CopyEnabled),
            typeof(bool),
            typeof(OutputRow),
            new FrameworkPropertyMetadata(true));

    public string? Label
    {
        get => (string?)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string? LabelCode
    {
        get => (string?)GetValue(LabelCodeProperty);
        set => SetValue(LabelCodeProperty, value);
    }

    public string? Formula
    {
        get => (string?)GetValue(FormulaProperty);
        set => SetValue(FormulaProperty, value);
    }

    public string? Value
    {
        get => (string?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public string? SecondaryValue
    {
        get => (string?)GetValue(SecondaryValueProperty);
        set => SetValue(SecondaryValueProperty, value);
    }

    public string? TertiaryValue
    {
        get => (string?)GetValue(TertiaryValueProperty);
        set => SetValue(TertiaryValueProperty, value);
    }

    public bool IsCompact
    {
        get => (bool)GetValue(IsCompactProperty);
        set => SetValue(IsCompactProperty, value);
    }

    public string? Unit
    {
        get => (string?)GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    public string? Description
    {
        get => (string?)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public string? Source
    {
        get => (string?)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public object? InfoContent
    {
        get => GetValue(InfoContentProperty);
        set => SetValue(InfoContentProperty, value);
    }

    public OutputRowInfoKind InfoKind
    {
        get => (OutputRowInfoKind)GetValue(InfoKindProperty);
        set => SetValue(InfoKindProperty, value);
    }

    public string? InfoToolTip
    {
        get => (string?)GetValue(InfoToolTipProperty);
        set => SetValue(InfoToolTipProperty, value);
    }

    public bool CopyEnabled
    {
        get => (bool)GetValue(CopyEnabledProperty);
        set => SetValue(CopyEnabledProperty, value);
    }

    public override void OnApplyTemplate()
    {
        // The base call runs first so the template is in place before its named parts are looked
        // up.
        base.OnApplyTemplate();

        // The row id comes from an explicit AutomationId, falling back to Name; for example, a row
        // named Capacity yields Capacity.Value, Capacity.SecondaryValue, Capacity.TertiaryValue
        // and Capacity.Info.
        var rowId = AutomationProperties.GetAutomationId(this);
        if (string.IsNullOrEmpty(rowId))
        {
            // If Name is empty as well, no automation ids are set below, but the value buttons
            // still get their accessible names.
            rowId = Name;
        }

        // Each value button gets an automation id and an accessible name.
        if (GetTemplateChild("ValueButton") is FrameworkElement valueButton)
        {
            if (!string.IsNullOrEmpty(rowId))
            {
                AutomationProperties.SetAutomationId(valueButton, rowId + ".Value");
            }

            BindAccessibleValueName(valueButton, ValueProperty);
        }

        // As with the first button, a part that is missing or is not a FrameworkElement is skipped
        // silently.
        if (GetTemplateChild("SecondaryValueButton") is FrameworkElement secondaryValueButton)
        {
            if (!string.IsNullOrEmpty(rowId))
            {
                AutomationProperties.SetAutomationId(secondaryValueButton, rowId + ".SecondaryValue");
            }

            BindAccessibleValueName(secondaryValueButton, SecondaryValueProperty);
        }

        if (GetTemplateChild("TertiaryValueButton") is FrameworkElement tertiaryValueButton)
        {
            if (!string.IsNullOrEmpty(rowId))
            {
                AutomationProperties.SetAutomationId(tertiaryValueButton, rowId + ".TertiaryValue");
            }

            BindAccessibleValueName(tertiaryValueButton, TertiaryValueProperty);
        }

        // The info toggle only gets an automation id; unlike the value buttons, no accessible name
        // is bound to it.
        if (!string.IsNullOrEmpty(rowId) && GetTemplateChild("InfoToggle") is FrameworkElement infoToggle)
        {
            AutomationProperties.SetAutomationId(infoToggle, rowId + ".Info");
        }
    }

    private void BindAccessibleValueName(FrameworkElement target, DependencyProperty valueProperty)
    {
        // The order of the child bindings matters: the converter reads label at index 0, formula
        // at 1, the chosen value at 2 and unit at 3.
        var binding = new MultiBinding { Converter = AccessibleValueName.Instance };
        DependencyProperty[] properties = [LabelProperty, FormulaProperty, valueProperty, UnitProperty];
        foreach (var property in properties)
        {
            // Source is set to the row itself, so the name follows the row's own properties
            // regardless of DataContext and refreshes whenever any of the four changes.
            binding.Bindings.Add(new Binding
            {
                Source = this,
                Path = new PropertyPath(property),
            });
        }

        // This replaces any Name already set on the part, and it is applied again each time the
        // template is applied.
        BindingOperations.SetBinding(target, AutomationProperties.NameProperty, binding);
    }

    /// <summary>Quantity name with its plain-text symbol, for example Capacity, FX.</summary>
    public static string QuantityName(string? label, string? formula)
    {
        // The symbol comes from PlainFormula, so empty or whitespace-only formulas count as having
        // no symbol.
        var symbol = PlainFormula(formula);
        // Trailing commas are removed after trimming, so a label of "Capacity, " becomes
        // "Capacity" and no doubled comma appears when the symbol is appended.
        var name = label?.Trim().TrimEnd(',') ?? string.Empty;
        // Empty parts are dropped so the result never starts or ends with a stray comma:
        // ("Capacity", "") gives "Capacity", ("", "FX") gives "FX".
        return (name, symbol) switch
        {
            ("", "") => string.Empty,
            (_, "") => name,
            ("", _) => symbol,
            _ => $"{name}, {symbol}",
        };
    }

    public static string PlainFormula(string? formula)
    {
        if (string.IsNullOrWhiteSpace(formula))
        {
            return string.Empty;
        }

        // The three passes run in order: the first removes font and style commands like \mathrm
        // entirely, the second keeps other command names without the backslash (\alpha becomes
        // alpha), and the third drops any remaining backslash with the character after it. Braces
        // and spaces go last. For example, F_{\mathrm{X}} becomes F_{{X}} after the first pass and
        // F_X at the end.
        return Regex.Replace(
            Regex.Replace(
                Regex.Replace(formula, @"\\(mathrm|text|mathit|mathbf|rm|it|bf|operatorname)\b", string.Empty),
                @"\\([a-zA-Z]+)", "$1"),
            @"\\.", string.Empty)
            .Replace("{", string.Empty)
            .Replace("}", string.Empty)
            .Replace(" ", string.Empty);
    }

    /// <summary>
    /// One shared stateless instance serves every row and button, and it converts in one direction
    /// only.
    /// </summary>
    private sealed class AccessibleValueName : IMultiValueConverter
    {
        public static readonly AccessibleValueName Instance = new();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Bound values that are not strings, such as an unset value, become null through the
            // as cast and are treated as empty.
            var quantity = QuantityName(values[0] as string, values[1] as string);
            // The value and unit are joined with a space after blank parts are dropped, so a
            // missing unit leaves no trailing space.
            var valueParts = new[] { values[2] as string, values[3] as string }
                .Where(part => !string.IsNullOrWhiteSpace(part));
            var value = string.Join(" ", valueParts);
            // For example, label Capacity, formula F_{X}, value 12.5 and unit kN give "Capacity,
            // F_X = 12.5 kN"; with no value and no unit, only "Capacity, F_X" is returned.
            return (quantity, value) switch
            {
                ("", "") => string.Empty,
                (_, "") => quantity,
                ("", _) => value,
                _ => quantity + " = " + value,
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The accessible name is only ever read from the row, so converting back is not
            // supported and throws.
            throw new NotSupportedException();
        }
    }
}
