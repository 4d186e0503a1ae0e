/*
 * Dialog outcomes; None, the zero member, is the enum's default value.
 */
namespace ZalroNo.Section.WPF.Controls;

public enum ModalDialogResult
{
    None,
    Primary,
    Secondary
}
