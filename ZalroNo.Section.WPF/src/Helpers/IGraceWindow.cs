using System;

namespace ZalroNo.Section.WPF.Helpers
{
    /// <summary>Abstracts the dispatcher-backed grace window so the grace-then-swap
    /// logic is testable without a live <see cref="System.Windows.Threading.Dispatcher"/>.</summary>
    internal interface IGraceWindow
    {
        /// <summary>True between <see cref="Start"/> and its elapse or <see cref="Cancel"/>.</summary>
        bool IsPending { get; }

        /// <summary>Arms the window; <paramref name="onElapsed"/> runs once when it elapses.</summary>
        void Start(Action onElapsed);

        /// <summary>Disarms the window so its elapse callback never runs.</summary>
        void Cancel();
    }
}
