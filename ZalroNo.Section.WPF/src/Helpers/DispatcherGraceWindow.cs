using System;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Helpers
{
    /// <summary>The <see cref="IGraceWindow"/> on a dispatcher: a one-shot timer of the given length and priority.</summary>
    internal sealed class DispatcherGraceWindow : IGraceWindow
    {
        private readonly DispatcherTimer _timer;
        private Action? _onElapsed;

        public DispatcherGraceWindow(Dispatcher dispatcher, TimeSpan length, DispatcherPriority priority)
        {
            _timer = new DispatcherTimer(priority, dispatcher) { Interval = length };
            _timer.Tick += (_, _) =>
            {
                _timer.Stop();
                var elapsed = _onElapsed;
                _onElapsed = null;
                elapsed?.Invoke();
            };
        }

        public bool IsPending => _timer.IsEnabled;

        /// <summary>A start while pending restarts the window with the new callback.</summary>
        public void Start(Action onElapsed)
        {
            _onElapsed = onElapsed;
            _timer.Stop();
            _timer.Start();
        }

        public void Cancel()
        {
            _timer.Stop();
            _onElapsed = null;
        }
    }
}
