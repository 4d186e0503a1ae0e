/*
 * Abstracts writing plain text to the clipboard behind one call.
 */
namespace ZalroNo.Desktop;

public interface IClipboardService
{
    void SetText(string text);
}
