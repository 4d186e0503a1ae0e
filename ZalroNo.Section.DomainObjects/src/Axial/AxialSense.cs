namespace ZalroNo.Section.DomainObjects.Axial;

/// <summary>
/// The sense of an axial force: compression or tension.
/// </summary>
public enum AxialSense
{
    Compression,
    Tension,
}
