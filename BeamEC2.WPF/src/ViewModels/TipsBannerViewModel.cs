using System.Reactive;
using BeamEC2.WPF.Models;
using BeamEC2.WPF.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.ViewModels
{
    public class TipsBannerViewModel : ViewModelBase
    {
        private readonly TipsService _tipsService;

        public TipsBannerViewModel(TipsService? tipsService = null) : base("")
        {
            _tipsService = tipsService ?? Splat.Locator.Current.GetService<TipsService>();

            // Expose current tip and visibility
            _tipsService.WhenAnyValue(x => x.CurrentTip)
                .ToPropertyEx(this, x => x.CurrentTip);

            _tipsService.WhenAnyValue(x => x.IsVisible)
                .ToPropertyEx(this, x => x.IsVisible);

            // Commands
            DismissTip = ReactiveCommand.Create(() => _tipsService.ShowNextTip());
            // CreateFromTask keeps the command running, and not executable again, until the
            // asynchronous disable has finished.
            DisableAllTips = ReactiveCommand.CreateFromTask(() => _tipsService.DisableAllTips());
            ShowNextTip = ReactiveCommand.Create(() => _tipsService.ShowNextTip());
        }

        /// <summary>
        /// The currently displayed tip (read-only from service).
        /// </summary>
        [ObservableAsProperty]
        public Tip? CurrentTip { get; }

        /// <summary>
        /// Whether the tip banner is visible.
        /// </summary>
        [ObservableAsProperty]
        public bool IsVisible { get; }

        /// <summary>
        /// Dismiss the current tip (show next).
        /// </summary>
        public ReactiveCommand<Unit, Unit> DismissTip { get; }

        /// <summary>
        /// Disable all tips.
        /// </summary>
        public ReactiveCommand<Unit, Unit> DisableAllTips { get; }

        /// <summary>
        /// Show the next tip.
        /// </summary>
        public ReactiveCommand<Unit, Unit> ShowNextTip { get; }
    }
}
