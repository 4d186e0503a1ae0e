using System.Windows.Controls;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Copy button that copies the surrounding InfoPopupContainer's content to the clipboard and
/// confirms it with a toast anchored at the button.
/// </summary>
public partial class PopupCopyButton : UserControl
{
  public PopupCopyButton() => InitializeComponent();

  private void OnCopyClicked(object sender, System.Windows.RoutedEventArgs e)
  {
    // Nothing happens outside an InfoPopupContainer or when the copy reports false; the toast
    // follows only a copy that returned true.
    if (CopyButton.FindAncestor<InfoPopupContainer>() is { } popup
        && ClipboardHelper.CopyScrollableToClipboard(popup))
      AnchoredToastHelper.Show("Copied to clipboard", CopyButton);
  }
}
