/*
 * Adds an application shutdown call to the restart-confirmation contract it extends.
 */
using ZalroNo.Update;

namespace ZalroNo.Desktop;

public interface IApplicationLifecycleService : IRestartConfirmation
{
    void Shutdown();
}
