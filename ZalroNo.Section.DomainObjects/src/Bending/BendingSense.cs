namespace ZalroNo.Section.DomainObjects.Bending;

/// <summary>
/// The sense a moment bends the section in. Under <see cref="Sagging"/> (a positive moment) the bottom face carries the
/// tension; under <see cref="Hogging"/> the top face does.
/// </summary>
public enum BendingSense
{
    Sagging,
    Hogging,
}
