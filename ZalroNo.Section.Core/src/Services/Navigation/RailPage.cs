namespace ZalroNo.Section.Core.Services.Navigation;

/// <summary>
/// One entry on the input rail. Its number is the step it asks the engineer to make; its name
/// is the job it does.
/// </summary>
public sealed record RailPage(NavDestination Destination, string Number, string Name)
{
    /// <summary>
    /// Numbers are strings so that the leading zero survives into Label.
    /// </summary>
    public static readonly RailPage Geometry = new(NavDestination.Geometry, "01", "Geometry");
    public static readonly RailPage Concrete = new(NavDestination.Concrete, "02", "Concrete");
    public static readonly RailPage RebarSteel = new(NavDestination.Steel, "03", "Rebar Steel");
    public static readonly RailPage ExposureClass = new(NavDestination.ExposureClass, "04", "Exposure Class");
    public static readonly RailPage CreepShrinkage = new(NavDestination.CreepShrinkage, "05", "Creep & Shrinkage");
    public static readonly RailPage Longitudinal = new(NavDestination.Reinforcement, "06", "Longitudinal");
    public static readonly RailPage Shear = new(NavDestination.ShearReinforcement, "07", "Shear");
    public static readonly RailPage Prestressing = new(NavDestination.Prestressing, "08", "Prestressing");
    public static readonly RailPage Forces = new(NavDestination.Forces, "09", "Forces");

    /// <summary>
    /// For example, Geometry gives "01 Geometry".
    /// </summary>
    public string Label => $"{Number} {Name}";

    /// <summary>
    /// Must stay below the fields above. Static initialisers run in textual order, so moving this
    /// list up would fill it with nulls. Its order is the rail order and matches the numbers.
    /// </summary>
    public static IReadOnlyList<RailPage> InputPages { get; } =
        [Geometry, Concrete, RebarSteel, ExposureClass, CreepShrinkage, Longitudinal, Shear, Prestressing, Forces];
}
