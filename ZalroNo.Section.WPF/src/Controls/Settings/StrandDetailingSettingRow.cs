namespace ZalroNo.Section.WPF.Controls.Settings;

/// <summary>
/// The strand-detailing toggle, with its copy owned by the type instead of by each host.
/// </summary>
public sealed class StrandDetailingSettingRow : SettingsToggleRow
{
    /// <summary>
    /// These are local values set after the base constructor, so attributes a host sets in XAML
    /// still replace them. Setting SwitchName here also names the switch.
    /// </summary>
    public StrandDetailingSettingRow()
    {
        Label = "Concrete cover and strand spacing";
        Description = "Checks the cover and spacing of pre-tensioned strands in a section. Off accepts the strands as placed. A Precast Element project keeps its own choice on its Project card.";
        SwitchName = "Check the cover and spacing of pre-tensioned strands";
    }
}
