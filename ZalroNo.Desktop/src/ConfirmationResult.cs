/*
 * Outcome the unsaved-changes dialog reports back: Save, DontSave or Cancel.
 */
namespace ZalroNo.Desktop;

public enum ConfirmationResult
{
    Save = 0,
    DontSave = 1,
    Cancel = 2,
}
