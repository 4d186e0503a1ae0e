using System;
using System.Collections.Generic;
using System.Windows.Input;
using ZalroNo.Section.Core.Services.Navigation;

namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// Builds the Command Palette's item list: every navigation entry plus a fixed set of
/// workspace actions that route through <see cref="CommandPaletteCommands"/>.
/// The window presents the items in the order they are listed here.
/// </summary>
/// <remarks>
/// Built once, when the palette window is. <see cref="Items"/> never recalculates.
/// Disposing the view model disposes every item.
/// </remarks>
public sealed class CommandPaletteViewModel : IDisposable
{
    /// <summary>
    /// Only these two group values are used. Navigation rows take the first, and every action row,
    /// including Edit history, takes the second.
    /// </summary>
    private const string NavigationGroup = "Navigation";
    private const string ActionsGroup = "Actions";

    /// <summary>
    /// Navigation rows share commands.Navigate and differ only in their NavDestination parameter,
    /// so adding a page means adding one NavItem line with a new destination.
    /// </summary>
    public CommandPaletteViewModel(CommandPaletteCommands commands)
    {
        // The workspace action rows differ only in name, icon and command.
        CommandPaletteItem Action(string name, string iconKey, ICommand command) =>
            new(name, ActionsGroup, iconKey, command, null);

        // One navigation row, through the shared navigation command.
        CommandPaletteItem NavItem(string name, string iconKey, NavDestination destination) =>
            new(name, NavigationGroup, iconKey, commands.Navigate, commandParameter: destination);

        // Position in this list is the display order, so reordering lines reorders the palette.
        // Edit history stays last, after Redo.
        Items =
        [
            NavItem("Geometry", "NavIcon.Geometry", NavDestination.Geometry),
            NavItem("Concrete", "NavIcon.Concrete", NavDestination.Concrete),
            NavItem("Rebar Steel", "NavIcon.Steel", NavDestination.Steel),
            NavItem("Exposure Class", "NavIcon.ExposureClass", NavDestination.ExposureClass),
            NavItem("Creep & Shrinkage", "NavIcon.CreepShrinkage", NavDestination.CreepShrinkage),
            NavItem("Longitudinal", "NavIcon.Reinforcement", NavDestination.Reinforcement),
            NavItem("Shear", "NavIcon.ShearReinforcement", NavDestination.ShearReinforcement),
            NavItem("Prestressing", "NavIcon.Prestressing", NavDestination.Prestressing),
            NavItem("Forces", "NavIcon.BasicLoads", NavDestination.Forces),
            NavItem("Results", "NavIcon.Results", NavDestination.Results),
            NavItem("Design", "NavIcon.Design", NavDestination.Design),
            NavItem("Settings", "NavIcon.Settings", NavDestination.Settings),

            Action("New Project", "PaletteIcon.NewProject", commands.NewProject),
            Action("Open Project", "PaletteIcon.OpenProject", commands.OpenProject),
            Action("Save Project", "PaletteIcon.SaveProject", commands.SaveProject),
            Action("Undo", "PaletteIcon.Undo", commands.Undo),
            Action("Redo", "PaletteIcon.Redo", commands.Redo),

            // The edit history window, opened through the same command the other doors share.
            new CommandPaletteItem(
                "Edit history", ActionsGroup, "PaletteIcon.EditHistory", commands.OpenEditHistory, HistoryDoor.Palette),
        ];
    }

    /// <summary>
    /// Every navigation item, then every workspace action, in a single flat list.
    /// </summary>
    public IReadOnlyList<CommandPaletteItem> Items { get; }

    public void Dispose()
    {
        foreach (var item in Items)
        {
            // Only the items are disposed here. The commands they hold come from
            // CommandPaletteCommands and are left alone.
            item.Dispose();
        }
    }
}
