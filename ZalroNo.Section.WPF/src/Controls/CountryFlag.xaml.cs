/*
 * Shows a country and exposes its display name, which is kept in step with the Country property.
 * Setting Country recomputes the read-only CountryName through ProfileCountries.DisplayName, so
 * bindings only ever write Country and read the name.
 */
using System.Windows;
using System.Windows.Controls;

using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.WPF.Controls;

public partial class CountryFlag : UserControl
{
    public static readonly DependencyProperty CountryProperty =
        DependencyProperty.Register(
            nameof(Country),
            typeof(ProfileCountry?),
            typeof(CountryFlag),
            new PropertyMetadata(null, OnCountryChanged));

    /// <summary>
    /// CountryName is registered read-only, so it can be set only through this key. Outside code
    /// can read it but never assign it.
    /// </summary>
    private static readonly DependencyPropertyKey CountryNamePropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(CountryName),
            typeof(string),
            typeof(CountryFlag),
            new PropertyMetadata(""));

    public static readonly DependencyProperty CountryNameProperty = CountryNamePropertyKey.DependencyProperty;

    public ProfileCountry? Country
    {
        get => (ProfileCountry?)GetValue(CountryProperty);
        set => SetValue(CountryProperty, value);
    }

    public string CountryName => (string)GetValue(CountryNameProperty);

    private static void OnCountryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Runs on every change of Country. A null country, including a reset to the default, turns
        // into an empty name rather than a null string.
        d.SetValue(CountryNamePropertyKey, e.NewValue is ProfileCountry country ? ProfileCountries.DisplayName(country) : "");
    }

    public CountryFlag()
    {
        InitializeComponent();
    }
}
