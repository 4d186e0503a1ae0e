namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The letters the section's axes are written with.
/// </summary>
/// <param name="Horizontal">The axis along the section's width.</param>
/// <param name="Vertical">The axis along the section's height.</param>
public sealed record SectionAxisLetters(string Horizontal, string Vertical)
{
    /// <summary>
    /// The axes' letters as the code reads them, which are also the names of its coordinate axes.
    /// </summary>
    public static SectionAxisLetters Section { get; } = new("x", "y");

    /// <summary>
    /// The letter a shear along <paramref name="axis"/> is written with.
    /// </summary>
    /// <param name="axis">The member's shear axis.</param>
    /// <returns><see cref="Vertical"/> for <see cref="ShearAxis.Vy"/>; <see cref="Horizontal"/> for <see cref="ShearAxis.Vx"/>.</returns>
    public string Level(ShearAxis axis) => axis switch
    {
        ShearAxis.Vy => Vertical,
        ShearAxis.Vx => Horizontal
    };
}
