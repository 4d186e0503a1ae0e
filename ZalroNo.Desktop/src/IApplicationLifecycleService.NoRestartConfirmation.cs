/*
 * Abstracts ending the application behind a single shutdown call.
 */
namespace ZalroNo.Desktop;

public interface IApplicationLifecycleService
{
    void Shutdown();
}
