/*
 * Holds a rectangle's height and width as UnitsNet lengths, each checked in its init accessor so
 * building the record with a non-positive value throws ArgumentException.
 */
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;

public sealed record RectangularSectionConfig
{
    private readonly Length _height;
    private readonly Length _width;

    public required Length Height
    {
        get => _height;
        init
        {
            // Checks the raw number in the Length's own unit, so zero is rejected as well as
            // negatives.
            if (value.Value <= 0)
                throw new ArgumentException("Height must be positive", nameof(value));

            _height = value;
        }
    }

    public required Length Width
    {
        get => _width;
        init
        {
            if (value.Value <= 0)
                throw new ArgumentException("Web width must be positive", nameof(value));

            _width = value;
        }
    }
}
