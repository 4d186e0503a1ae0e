namespace ZalroNo.Section.Core.Models.Design;

/// <summary>Where the reinforcing steel's CO2 rate comes from.</summary>
public enum SteelCo2SourceKind {
    /// <summary>
    /// Boverket takes the published Boverket rate; Custom takes a rate set any other way.
    /// </summary>
    Boverket,
    Custom,
}
