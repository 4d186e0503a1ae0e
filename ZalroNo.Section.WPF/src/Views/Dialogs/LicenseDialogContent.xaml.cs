using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels;
using ReactiveUI;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;

namespace ZalroNo.Section.WPF.Views.Dialogs;

public partial class LicenseDialogContent : ReactiveUserControl<LicenseDialogViewModel>
{
    public LicenseDialogContent()
    {
        InitializeComponent();

        // This is set once here rather than on activation, because it never changes.
        SeatsHintText.Text = "Shown to holders of this license key only.";

        // Purely presentational flip between the remove button and its inline
        // confirmation: manages no state of its own.
        RemoveKeyButton.Click += (_, _) => ShowConfirmRemove(true);
        // Keeping the key only hides the confirmation and runs no command.
        KeepKeyButton.Click += (_, _) => ShowConfirmRemove(false);

        // Copies the activated key to the clipboard.
        CopyKeyButton.Click += (_, _) =>
        {
            string? key = ViewModel?.ActivatedKey;
            // While no key is activated, nothing is copied and no toast shows.
            if (key is null) return;

            Clipboard.SetText(key);
            AnchoredToastHelper.Show(
                "Copied to clipboard",
                CopyKeyButton,
                ToastType.Success);
        };

        MoreSeatsLink.Click += (_, _) =>
        {
            // UseShellExecute lets the shell hand the mail URI to the default handler, since
            // without it Process.Start would try to run it as a file. Nothing happens while no
            // address is offered.
            if (ViewModel?.MoreSeatsMail is { } mail)
                Process.Start(new ProcessStartInfo(mail.AbsoluteUri) { UseShellExecute = true });
        };

        // Bindings made here are disposed on deactivation and rebuilt on the next activation, so
        // each showing starts from the current view model state.
        this.WhenActivated(disposables =>
        {
            // Every activation starts without the removal confirmation.
            ShowConfirmRemove(false);

            // LicensedPanel and UnlicensedPanel take opposite values of this one stream, so
            // exactly one of them shows at a time.
            var licensed = this.WhenAnyValue(x => x.ViewModel!.ActivatedKey)
                .Select(key => key is not null);

            licensed.Select(is_ => is_.ToVisibility())
                .BindTo(this, v => v.LicensedPanel.Visibility)
                .DisposeWith(disposables);

            licensed.Select(is_ => (!is_).ToVisibility())
                .BindTo(this, v => v.UnlicensedPanel.Visibility)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ActivatedKey, v => v.ActivatedKeyBox.Text)
                .DisposeWith(disposables);

            // The status text, in both panels.
            this.OneWayBind(ViewModel, vm => vm.StatusText, v => v.LicensedStatusText.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.StatusText, v => v.UnlicensedStatusText.Text)
                .DisposeWith(disposables);

            // Unlicensed prose — a static explanation.
            TrialSentence.Text = "Everything works during the trial. No key is needed.";
            HaveAKeyLabel.Text = "Have a license key?";

            // The remaining trial is the title while there is one; the trial
            // sentence and the key label show only then.
            var trialLeft = this.WhenAnyValue(x => x.ViewModel!.TrialLeft);

            // Once no trial time remains, the title falls back to a fixed text.
            trialLeft.Select(left => left ?? "No license on this computer")
                .BindTo(this, v => v.UnlicensedTitle.Text)
                .DisposeWith(disposables);

            // This is true only while TrialLeft has a value. It drives the trial sentence, the key
            // label and the row spacing, while the panel switch follows ActivatedKey instead.
            var unlicensed = trialLeft.Select(left => left is not null);

            unlicensed.Select(is_ => is_.ToVisibility())
                .BindTo(this, v => v.TrialSentence.Visibility)
                .DisposeWith(disposables);

            unlicensed.Select(is_ => is_.ToVisibility())
                .BindTo(this, v => v.HaveAKeyLabel.Visibility)
                .DisposeWith(disposables);

            // The key row's top gap complements the label above it. While the trial shows,
            // HaveAKeyLabel's own top margin of 16 already spaces the block, so the row sits only
            // 6 below the label. Once the label collapses, the row takes the 16 gap itself.
            unlicensed.Select(is_ => new Thickness(0, is_ ? 6 : 16, 0, 0))
                .BindTo(this, v => v.KeyRow.Margin)
                .DisposeWith(disposables);

            // The licensed title names the customer, falling back to the status.
            this.WhenAnyValue(x => x.ViewModel!.Entitlement, x => x.ViewModel!.StatusText,
                    (entitlement, status) => entitlement?.Customer ?? status)
                .BindTo(this, v => v.LicensedTitle.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.Entitlement, v => v.ProductText.Text,
                entitlement => entitlement?.Product)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.Entitlement, v => v.SeatsText.Text,
                entitlement => entitlement?.SeatCount.ToString())
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.ValidUntil, v => v.ValidUntilText.Text)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.LastConfirmed, v => v.LastConfirmedText.Text)
                .DisposeWith(disposables);

            // Product, validity and seats show only when there is an entitlement.
            var hasVerification = this.WhenAnyValue(x => x.ViewModel!.Entitlement)
                .Select(entitlement => (entitlement is not null).ToVisibility());

            // Each element subscribes to the same query separately, so all five appear and
            // disappear together with the entitlement.
            foreach (var element in new UIElement[]
            {
                ProductText, ValidUntilLabel, ValidUntilText, SeatsLabel, SeatsText,
            })
            {
                hasVerification.BindTo(element, e => e.Visibility).DisposeWith(disposables);
            }

            // The last confirmation shows only when there is one.
            var lastConfirmed = this.WhenAnyValue(x => x.ViewModel!.LastConfirmed)
                .Select(text => (text is not null).ToVisibility());

            // Only a null LastConfirmed hides the label and its text, so an empty string still
            // shows both.
            lastConfirmed.BindTo(this, v => v.LastConfirmedLabel.Visibility)
                .DisposeWith(disposables);

            lastConfirmed.BindTo(this, v => v.LastConfirmedText.Visibility)
                .DisposeWith(disposables);

            // The key to activate.
            this.Bind(ViewModel, vm => vm.LicenseKey, v => v.LicenseKeyBox.Text)
                .DisposeWith(disposables);

            // The button follows the command's ability to execute, so it is disabled whenever
            // activation cannot run.
            this.BindCommand(ViewModel, vm => vm.ActivateCommand, v => v.ActivateButton)
                .DisposeWith(disposables);

            // Removal runs only from the confirmation.
            this.BindCommand(ViewModel, vm => vm.RemoveKeyCommand, v => v.ConfirmRemoveButton)
                .DisposeWith(disposables);

            // The message in the licensed panel.
            this.OneWayBind(ViewModel, vm => vm.Message, v => v.LicensedMessage.Text)
                .DisposeWith(disposables);

            // The same message in the unlicensed panel, where Activate lives.
            this.OneWayBind(ViewModel, vm => vm.Message, v => v.UnlicensedMessage.Text)
                .DisposeWith(disposables);

            // Unlike the null checks elsewhere here, an empty message also hides both message
            // lines.
            var hasMessage = this.WhenAnyValue(x => x.ViewModel!.Message)
                .Select(message => (!string.IsNullOrEmpty(message)).ToVisibility());

            hasMessage.BindTo(this, v => v.LicensedMessage.Visibility)
                .DisposeWith(disposables);

            hasMessage.BindTo(this, v => v.UnlicensedMessage.Visibility)
                .DisposeWith(disposables);

            // The seats on this key.
            this.OneWayBind(ViewModel, vm => vm.Seats, v => v.SeatsList.ItemsSource)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.SeatsTitle, v => v.SeatsTitleText.Text)
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.RefreshSeatsCommand, v => v.RefreshSeatsButton)
                .DisposeWith(disposables);

            // The seats panel shows only when there is a seat list.
            this.WhenAnyValue(x => x.ViewModel!.Seats)
                .Select(seats => (seats is not null).ToVisibility())
                .BindTo(this, v => v.SeatsPanel.Visibility)
                .DisposeWith(disposables);

            // Optional, so the usage line stays hidden when there is none.
            this.OneWayBind(ViewModel, vm => vm.UsageLine, v => v.UsageText.Text)
                .DisposeWith(disposables);

            // Only null hides the line, so an empty string still keeps it visible.
            this.WhenAnyValue(x => x.ViewModel!.UsageLine)
                .Select(line => (line is not null).ToVisibility())
                .BindTo(this, v => v.UsageText.Visibility)
                .DisposeWith(disposables);

            // Only while a mail address for more seats is offered.
            this.WhenAnyValue(x => x.ViewModel!.MoreSeatsMail)
                .Select(mail => (mail is not null).ToVisibility())
                .BindTo(this, v => v.MoreSeatsText.Visibility)
                .DisposeWith(disposables);

            // Refreshes the seats whenever a view model is set.
            this.WhenAnyValue(x => x.ViewModel!)
                .WhereNotNull()
                .Subscribe(vm => vm.RefreshSeatsCommand.Execute().Subscribe())
                .DisposeWith(disposables);

            // The request panel shows only when a request is offered.
            this.OneWayBind(ViewModel, vm => vm.Request, v => v.RequestPanel.ViewModel)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel!.Request.IsOffered)
                .Select(offered => offered.ToVisibility())
                .BindTo(this, v => v.RequestPanel.Visibility)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Exactly one of the remove button and its confirmation is visible after every call.
    /// </summary>
    private void ShowConfirmRemove(bool confirming)
    {
        ConfirmRemovePanel.Visibility = confirming ? Visibility.Visible : Visibility.Collapsed;
        RemoveKeyButton.Visibility = confirming ? Visibility.Collapsed : Visibility.Visible;
    }
}
