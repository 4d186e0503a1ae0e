namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>What the centre marks of a ring group stand for.</summary>
public enum CentreMarking
{
    /// <summary>The group holds no centre marks.</summary>
    None,

    /// <summary>Each mark sits at the centre of a circle.</summary>
    AtACircleCentre,

    /// <summary>The marks sit at no circle's centre.</summary>
    AtNoCircleCentre,
}
