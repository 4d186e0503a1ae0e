using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.ViewModels;

namespace ZalroNo.Section.WPF.Views.Dialogs;

/// <summary>
/// Panel on the licensing page for asking the vendor for a trial extension or a license.
/// The buttons bind to the view model's commands, and each button's label shows whether
/// its request has been sent.
/// </summary>
public partial class LicenseRequestPanel : ReactiveUserControl<LicenseRequestViewModel>
{
    public LicenseRequestPanel()
    {
        // Named elements such as ReachesVendorText stay null until InitializeComponent has loaded
        // the XAML, so it must run before any of them are touched.
        InitializeComponent();

        ReachesVendorText.Text =
            "A request reaches ZalroNo at once, with this computer's trial dates.";

        // A hint inside the reply address box, shown while the box is empty.
        TextBoxPlaceholder.SetText(
            ReplyAddressBox, "Where should the key go? (optional)");

        // Bindings are made here rather than in the constructor so that the disposables release
        // them when the view deactivates and none outlive it.
        this.WhenActivated(disposables =>
        {
            // BindCommand also enables or disables the button as the command's CanExecute changes.
            this.BindCommand(ViewModel, vm => vm.RequestExtensionCommand, v => v.RequestExtensionButton)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.RequestPurchaseCommand, v => v.RequestPurchaseButton)
                .DisposeWith(disposables);

            // The sent flag reads back as the button's own label.
            this.OneWayBind(ViewModel, vm => vm.ExtensionSent, v => v.RequestExtensionButton.Content,
                sent => sent ? "Request sent" : "Request extension").DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.PurchaseSent, v => v.RequestPurchaseButton.Content,
                sent => sent ? "Request sent" : "Get a license").DisposeWith(disposables);

            RefusedEditBinding.Bind(
                this, ViewModel, vm => vm.ReplyAddress, v => v.ReplyAddressBox.Text)
                .DisposeWith(disposables);
        });
    }
}
