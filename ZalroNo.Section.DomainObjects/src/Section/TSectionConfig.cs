using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;

/// <summary>
/// Defines immutable standard dimensional configuration for a T-shaped section.
/// </summary>
public sealed record TSectionConfig
{
    /// <summary>
    /// Total height of the section.
    /// </summary>
    public Length Height
    {
        get;
        init;
    }

    /// <summary>
    /// Thickness of the vertical web.
    /// </summary>
    public Length WebWidth
    {
        get;
        init;
    }

    /// <summary>
    /// Width of the horizontal flange (deck flange).
    /// </summary>
    public Length FlangeWidth
    {
        get;
        init;
    }

    /// <summary>
    /// Thickness of the horizontal flange (deck flange).
    /// </summary>
    public Length FlangeThickness
    {
        get;
        init;
    }

    /// <summary>
    /// Optional width of the web at the flange intersection (bottom flange base), if different from WebWidth.
    /// </summary>
    public Length? FlangeBaseWidth
    {
        get;
        init;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TSectionConfig"/> record.
    /// </summary>
    /// <param name="height">The total height of the section.</param>
    /// <param name="webWidth">The thickness of the vertical web.</param>
    /// <param name="flangeWidth">The width of the horizontal flange.</param>
    /// <param name="flangeThickness">The thickness of the horizontal flange.</param>
    /// <param name="flangeBaseWidth">Optional width of the web at the flange intersection.</param>
    public TSectionConfig(Length height, Length webWidth, Length flangeWidth, Length flangeThickness, Length? flangeBaseWidth = null)
    {
        // These checks read the raw Value in each quantity's own unit, which is enough because the
        // sign does not depend on the unit.
        if (height.Value <= 0.0)
        {
            throw new ArgumentException("Height must be positive", nameof(height));
        }

        if (webWidth.Value <= 0.0)
        {
            throw new ArgumentException("Web width must be positive", nameof(webWidth));
        }

        if (flangeWidth.Value <= 0.0)
        {
            throw new ArgumentException("Flange width must be positive", nameof(flangeWidth));
        }

        if (flangeThickness.Value <= 0.0)
        {
            throw new ArgumentException("Flange thickness must be positive", nameof(flangeThickness));
        }

        // UnitsNet comparisons convert between units, so mixed units compare correctly. Equal
        // widths are allowed.
        if (flangeWidth < webWidth)
        {
            throw new ArgumentException("Flange width must be greater than or equal to web width");
        }

        // Strict inequality leaves a web of nonzero depth below the flange.
        if (flangeThickness >= height)
        {
            throw new ArgumentException("Flange thickness must be less than total height");
        }

        // Null means no separate base width. A given value is checked only against the web width,
        // not against the flange width.
        if (flangeBaseWidth.HasValue)
        {
            if (flangeBaseWidth.Value.Value <= 0.0)
            {
                throw new ArgumentException("Flange base width must be positive", nameof(flangeBaseWidth));
            }

            if (flangeBaseWidth.Value < webWidth)
            {
                throw new ArgumentException("Flange base width must be greater than or equal to web width");
            }
        }

        // Properties are assigned only after every check has passed.
        Height = height;
        WebWidth = webWidth;
        FlangeWidth = flangeWidth;
        FlangeThickness = flangeThickness;
        FlangeBaseWidth = flangeBaseWidth;
    }
}
