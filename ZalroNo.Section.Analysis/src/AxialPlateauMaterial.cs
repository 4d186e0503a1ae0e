namespace ZalroNo.Section.Analysis;

/// <summary>
/// The material that carries an axial load over a fiber strain plateau.
/// </summary>
public enum AxialPlateauMaterial
{
    /// <summary>Concrete over the plateau: the compression branch (positive strain is crushing).</summary>
    Concrete,

    /// <summary>Reinforcement over the plateau: the tension law (negative strain is yielding).</summary>
    Reinforcement,
}
