using BeamEC2.Utilities.Helpers;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels
{
    /// <summary>
    /// ViewModel for the splash screen displayed during application startup.
    /// </summary>
    public class SplashScreenViewModel : ViewModelBase
    {
        private string _status = string.Empty;

        public SplashScreenViewModel() : base("Beam EC2")
        {
            // ToString(3) keeps only the major, minor and build parts of the version.
            Version = VersionHelper.GetCurrentVersion().ToString(3);
        }

        /// <summary>
        /// Gets the application version string.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// Gets or sets the current status message displayed on the splash screen.
        /// </summary>
        public string Status
        {
            get => _status;
            // Raises a change notification only when the text actually differs, so the bound label
            // redraws just on real updates.
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }
    }
}
