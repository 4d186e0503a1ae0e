// Stand-in for the ReactiveMarbles.Extensions.Hosting.ReactiveUI package, which is not served.
// Services come from the container first and then from the Splat resolver that was current before;
// Splat hands out the last one, so what is registered with Splat (also after the build) wins.
// Registrations go to that earlier resolver, as the built container takes none.
using Microsoft.Extensions.DependencyInjection;
using Splat;

namespace ReactiveMarbles.Extensions.Hosting.ReactiveUI;

internal sealed class MicrosoftDependencyResolver(IServiceProvider provider, IDependencyResolver registrations)
    : FuncDependencyResolver(
        (serviceType, contract) => FromContainer(provider, serviceType, Named(contract))
            .Concat(registrations.GetServices(serviceType, Named(contract)).OfType<object>()),
        (factory, serviceType, contract) => registrations.Register(factory, serviceType, Named(contract)),
        (serviceType, contract) => registrations.UnregisterCurrent(serviceType, Named(contract)),
        (serviceType, contract) => registrations.UnregisterAll(serviceType, Named(contract)))
{
    // The container has no contracts: it answers only the unnamed registration.
    private static IEnumerable<object> FromContainer(IServiceProvider provider, Type? serviceType, string? contract) =>
        serviceType == null || contract != null
            ? []
            : provider.GetServices(serviceType).OfType<object>();

    // The unnamed registration may come as null or as an empty contract.
    private static string? Named(string? contract) => string.IsNullOrEmpty(contract) ? null : contract;
}
