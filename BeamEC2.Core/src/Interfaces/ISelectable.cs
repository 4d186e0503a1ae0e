namespace BeamEC2.Core.Interfaces;

/// <summary>
/// Interface for objects that can be selected in a UI context
/// </summary>
public interface ISelectable
{
    /// <summary>
    /// Gets or sets whether this object is currently selected
    /// </summary>
    bool IsSelected { get; set; }
}
