using System.Collections;
using System.Windows.Input;

namespace ZalroNo.Section.Core.ViewModels.Settings;

/// <summary>A settings choice as the view lists it, whatever the type of its value: its options and the command that picks one.</summary>
public interface ISettingsChoice
{
    IEnumerable Options { get; }

    ICommand SelectCommand { get; }
}
