namespace ZalroNo.Section.Core.ViewModels.Visualization;

/// <summary>A circle drawn over the section, kept by its id: its bounding box on the canvas.</summary>
public interface IPositionedVisual
{
    Guid Id { get; }

    double Left { get; set; }

    double Top { get; set; }

    double Diameter { get; set; }
}
