namespace ZalroNo.UI.Behaviors
{
    /// <summary>
    /// Static settings for scroll wheel behavior shared across the application.
    /// </summary>
    public static class ScrollWheelSettings
    {
        /// <summary>
        /// When true, mouse wheel changes the selected combo item (with hover threshold).
        /// When false, mouse wheel scrolls the outer ScrollViewer.
        /// </summary>
        public static bool IsScrollToChangeEnabled { get; set; }

        /// <summary>
        /// Controls how long the mouse must hover over a control/panel before
        /// its scroll-wheel behavior activates (combo changes option or panel scrolls).
        /// </summary>
        public const int HoverThresholdMs = 300;
    }
}
