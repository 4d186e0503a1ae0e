/*
 * Maps a load coordinate system to the property name that displays a coordinate in that system.
 */
using System;
using BeamEC2.Core.Domain.Loads;

namespace BeamEC2.WPF.ViewModels.Loads;

internal static class LoadCoordinateRules
{
    /// <summary>
    /// Appends a suffix for the system, so "X" with LocalRelative gives "X_LocalRelative"; an enum
    /// value outside the four listed cases throws ArgumentOutOfRangeException.
    /// </summary>
    public static string DisplayedCoordinate(LoadCoordinates loadCoordinates, string coordinate) => loadCoordinates switch
    {
        LoadCoordinates.LocalAbsolute => $"{coordinate}_Local",
        LoadCoordinates.LocalRelative => $"{coordinate}_LocalRelative",
        LoadCoordinates.GlobalAbsolute => $"{coordinate}_Global",
        LoadCoordinates.GlobalRelative => $"{coordinate}_GlobalRelative",
        _ => throw new ArgumentOutOfRangeException(nameof(loadCoordinates), loadCoordinates, null)
    };
}
