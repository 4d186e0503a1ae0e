/*
 * Names the three buttons a modal dialog can present.
 */
namespace ZalroNo.Section.WPF.Controls;

public enum ModalDialogButton
{
    Primary,
    Secondary,
    Close
}
