namespace ZalroNo.Section.Core.Services.Navigation;

/// <summary>
/// A page the shell can navigate to.
/// </summary>
public enum NavDestination
{
    Geometry,
    Concrete,
    Steel,
    ExposureClass,
    CreepShrinkage,
    Fire,
    Reinforcement,
    ShearReinforcement,
    Prestressing,
    Forces,
    Results,
    Design,
    Report,
    Settings,
}
