namespace ZalroNo.Section.Core.Models;

/// <summary>The compressive stress block adopted for a concrete design context.</summary>
public enum StressBlockType {
    /// <summary>The rectangular stress block.</summary>
    Rectangular = 0,

    /// <summary>The linear stress-strain diagram.</summary>
    Linear = 1,

    /// <summary>The parabola-rectangle diagram.</summary>
    ParabolicRectangular = 2,
}
