/*
 * Contract for placing a string of text on the clipboard.
 */
namespace ZalroNo.Desktop;

public interface IClipboardService
{
    void SetText(string text);
}
