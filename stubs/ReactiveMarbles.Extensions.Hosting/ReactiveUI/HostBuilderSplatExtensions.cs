// Stand-in for the ReactiveMarbles.Extensions.Hosting.ReactiveUI package, which is not served.
// Once the host's container is built, Splat answers from it as well as from its own registrations.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Splat;

namespace ReactiveMarbles.Extensions.Hosting.ReactiveUI;

public static class HostBuilderSplatExtensions
{
    public static IHostBuilder ConfigureSplatForMicrosoftDependencyResolver(this IHostBuilder hostBuilder) =>
        hostBuilder.UseServiceProviderFactory(context =>
        {
            // The same validation the default builder asks for.
            var isDevelopment = context.HostingEnvironment.IsDevelopment();
            return new SplatServiceProviderFactory(new ServiceProviderOptions
            {
                ValidateScopes = isDevelopment,
                ValidateOnBuild = isDevelopment,
            });
        });

    private sealed class SplatServiceProviderFactory(ServiceProviderOptions options) : IServiceProviderFactory<IServiceCollection>
    {
        public IServiceCollection CreateBuilder(IServiceCollection services) => services;

        public IServiceProvider CreateServiceProvider(IServiceCollection containerBuilder)
        {
            var provider = containerBuilder.BuildServiceProvider(options);
            Locator.SetLocator(new MicrosoftDependencyResolver(provider, Locator.GetLocator()));
            return provider;
        }
    }
}
