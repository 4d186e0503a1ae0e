namespace ZalroNo.Section.Core.Projections;

/// <summary>Which interaction diagrams are drawn.</summary>
public enum InteractionDiagramSet {
    /// <summary>
    /// Biaxial draws both Mx and My; the other two values each draw a single axis.
    /// </summary>
    Biaxial,
    MxOnly,
    MyOnly,
}
