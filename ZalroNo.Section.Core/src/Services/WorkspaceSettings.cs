/*
 * Groups of settings as immutable records: every property is init-only with a default, so an
 * instance built with nothing set holds the default state, and changes are made by copying with a
 * with-expression. Records compare by value. The System.Text.Json attribute controls how one
 * property is written when these records are serialized.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.Services;

public sealed record QuickPatternSettings
{
    public double Cover { get; init; } = 0.0;
    public double Diameter { get; init; } = 16.0;
    public double TopDiameter { get; init; } = 0.0;
    public int TopBars { get; init; } = 3;
    public int BottomBars { get; init; } = 3;
    public int SlabBottomBars { get; init; } = 3;
    public int SideBars { get; init; } = 2;
    public int TopLayers { get; init; } = 2;
    public int BottomLayers { get; init; } = 1;
    public double Spacing { get; init; } = 150.0;
    public int StackBars { get; init; } = 4;
    public string StackPosition { get; init; } = "BothSides";
    public string SelectedPattern { get; init; } = "4Corner";
    public bool ShowDimensionLines { get; init; } = false;
    public bool ShowBarLabels { get; init; } = false;
    public bool ReplaceMode { get; init; } = true;
}

public sealed record DesignForcesViewSettings
{
    public bool HighlightMaxMin { get; init; } = true;
    public bool HideSwitchedOffEquations { get; init; } = false;
}

public sealed record ResultsViewSettings
{
    public bool ShowGoverningLoadCase { get; init; } = true;
    public bool HideDeactivatedChecks { get; init; } = false;
}

public sealed record MeshFieldViewSettings
{
    /// <summary>
    /// With no initializer, this takes the enum's zero value when it is not set.
    /// </summary>
    public Visualization.MeshField.MeshFieldKind Field { get; init; }
    public bool ShowMeshEdges { get; init; } = true;
}

public sealed record WindowStateSettings
{
    public double Width { get; init; } = 1360;

    public double Height { get; init; } = 860;

    /// <summary>
    /// Nullable, so a missing position can be told apart from a coordinate of zero.
    /// </summary>
    public double? Left { get; init; }

    public double? Top { get; init; }

    public bool IsMaximized { get; init; }

    public bool? RailFoldedByChoice { get; init; }

    /// <summary>
    /// When null, this property is left out of the written JSON instead of appearing as null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? SidebarCollapsed { get; init; }
}
