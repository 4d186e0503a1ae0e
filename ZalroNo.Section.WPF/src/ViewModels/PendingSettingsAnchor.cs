/*
 * Keeps one pending settings anchor until it is taken, so each request is handed out once.
 */
namespace ZalroNo.Section.WPF.ViewModels
{
    public sealed class PendingSettingsAnchor
    {
        private SettingsAnchor? _requested;

        public void Request(SettingsAnchor anchor) => _requested = anchor;

        public SettingsAnchor? Take()
        {
            var requested = this._requested;
            // A second Take returns null until Request runs again.
            this._requested = null;
            return requested;
        }
    }
}
