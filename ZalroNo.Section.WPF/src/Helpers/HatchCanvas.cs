namespace ZalroNo.Section.WPF.Helpers
{
    /// Orientation of the canvas a hatch pattern is drawn onto. <see cref="YDown"/> is the default
    /// screen convention (y grows downward); <see cref="YUp"/> paints hatch lines in a y-up
    /// coordinate space, as a chart overlay does. The pattern's X shift is always the caller's,
    /// the same for both orientations.
    public enum HatchCanvas
    {
        /// <summary>
        /// YDown is the first member, so it is the default orientation.
        /// </summary>
        YDown,
        YUp,
    }
}
