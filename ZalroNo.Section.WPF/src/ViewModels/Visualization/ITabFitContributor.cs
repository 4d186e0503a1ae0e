using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.WPF.ViewModels.Visualization
{
    /// A view model that contributes its tab's placed marks to the preview FitBounds
    /// contract. Implemented ONCE per content tab — the picker-driven diagram pages
    /// each fit their own current family, the other tabs their own derived inputs, and
    /// the visualization's tab code only asks which tab is showing.
    internal interface ITabFitContributor
    {
        /// <summary>
        /// Adds this tab's placed marks to builder. The vm argument supplies the visualization
        /// state the tab reads.
        /// </summary>
        void Contribute(SectionFitItems builder, SectionVisualizationViewModel vm);
    }
}
