/*
 * Hosts the section visualization tab and exposes its layout pieces to outside code. Chrome
 * bundles the tab's visual elements, and FitInputChanged signals when any of them changes
 * visibility or the info panel resizes. Bind hands one CompositeDisposable to every binder and to
 * the label-drag helper so their subscriptions share a lifetime. ReserveToolbarRow switches the
 * zoom panel between docked and floating layouts.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.UI;
using ReactiveUI;
using ReactiveMarbles.ObservableEvents;

namespace ZalroNo.Section.WPF.Views.Visualization
{
    /// <summary>
    /// Interaction logic for SectionTabView.xaml
    /// </summary>
    internal partial class SectionTabView : ReactiveUserControl<SectionVisualizationViewModel>
    {
        /// <summary>
        /// Built with this view; chip mouse-downs and reset clicks are forwarded to it.
        /// </summary>
        private readonly ForceArrowLabelDrag _forceArrowLabelDrag;

        /// <summary>
        /// A new TabChrome is built on each read; the zoom panel's bounds are passed as null while
        /// it is docked.
        /// </summary>
        internal TabChrome Chrome => new(
            VisualizationBorder,
            PanZoomContainer,
            SectionCanvas,
            SectionTabInfoPanel,
            SectionAxisIndicator,
            SectionZoomPanel.IsDocked ? null : SectionZoomPanel.ChromeBounds,
            PanIndicator);

        internal IObservable<Unit> FitInputChanged { get; }

        public SectionTabView()
        {
            InitializeComponent();
            _forceArrowLabelDrag = new ForceArrowLabelDrag(this);
            // Merges four event streams into payload-free Unit signals, one per visibility or size
            // change.
            FitInputChanged = Observable.Merge(
                SectionTabInfoPanel.Events().IsVisibleChanged.Select(_ => Unit.Default),
                SectionZoomPanel.ChromeBounds.Events().IsVisibleChanged.Select(_ => Unit.Default),
                SectionAxisIndicator.Events().IsVisibleChanged.Select(_ => Unit.Default),
                SectionTabInfoPanel.Events().SizeChanged.Select(_ => Unit.Default));
        }

        internal void Bind(CompositeDisposable d, SectionViewportController viewport)
        {
            // Zoom and pan transforms are passed separately; the reinforcement path and bar bitmap
            // cache go as one tuple.
            PanZoomBinder.Bind(
                d, this, SectionCanvas, SectionZoomTransform, SectionPanTransform,
                (ReinforcementPath, BarsBitmapCache));
            SectionTabBinder.Bind(d, this);
            BarInteractionBinder.Bind(d, this, viewport);
            _forceArrowLabelDrag.Bind(d);
        }

        internal void ReserveToolbarRow(bool reserve)
        {
            // True gives the row auto height, puts the zoom panel in row 0, clips the container
            // and docks the panel. False collapses the row and moves the panel to row 1.
            ToolbarRow.Height = reserve ? GridLength.Auto : new GridLength(0);
            Grid.SetRow(SectionZoomPanel, reserve ? 0 : 1);
            PanZoomContainer.ClipToBounds = reserve;
            SectionZoomPanel.IsDocked = reserve;
            // ClearValue drops the local value so the style or default caption width applies
            // again.
            if (reserve) SectionZoomPanel.CaptionReserveWidth = 0;
            else SectionZoomPanel.ClearValue(ZoomControlPanel.CaptionReserveWidthProperty);
        }

        private void ForceArrowChip_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            => _forceArrowLabelDrag.Begin(sender, e);

        private void ResetForceArrowLabel_Click(object sender, RoutedEventArgs e)
            => _forceArrowLabelDrag.Reset(sender, e);
    }
}
